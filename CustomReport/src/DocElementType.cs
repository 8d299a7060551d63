/*
 * Kinds of report element; ReportView lays out its body items by switching on these values.
 */
namespace CustomReport
{
	/// <summary>
	/// 文件元素種類
	/// </summary>
	public enum DocElementType
	{
		HeaderText,
		HeaderGraph,
		FooterText,
		FooterGraph,
		Text,
		ColorText,
		Title,
		ColorTitle,
		ContinueLineText,
		OutlineText,
		Image,
		Table,
		ColorTable,
		NewPage,
		OffsetY
	}
}
