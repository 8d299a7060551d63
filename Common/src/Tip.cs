namespace Common
{
    /// <summary>
    /// 安全卡的秘钥验证委托。
    /// </summary>
    /// <param name="password">秘钥。</param>
    /// <returns>验证结果。</returns>
    public delegate int SecureCheckHandler(string password);
}
