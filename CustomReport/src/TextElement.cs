using System;

namespace CustomReport
{
	#region Element type define
	/// <summary>
	/// Body text with its own font: the colour text element but for its Type (Report.Show does not
	/// use its colour).
	/// </summary>
	[Serializable]
	public class TextElement:TextElement2, IDocumentElement
	{
		public new DocElementType Type{ 
			get{ return DocElementType.Text; } 
		}
	}
	#endregion
}
