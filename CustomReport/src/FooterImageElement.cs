/*
 * IDocumentElement is listed again, so calls through the interface reach this hiding Type and
 * report FooterGraph.
 */
using System;

namespace CustomReport
{
	#region FooterImage
	/// <summary>
	/// 頁尾影像物件：與頁首影像物件相同，只有 Type 不同
	/// </summary>
	[Serializable()]
	public class FooterImageElement : HeaderImageElement, IDocumentElement
	{
		public new DocElementType Type
		{
			get{return DocElementType.FooterGraph;}
		}
	}
	#endregion
}
