namespace Common.Patterns
{
    /// <summary>
    /// 观察者模式中的事件委托。
    /// </summary>
    /// <param name="sender">事件触发者。</param>
    /// <param name="data">传递的数据。</param>
    public delegate void DelayEventHandler<T>(object sender, T data);
}
