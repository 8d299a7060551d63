using System;

namespace CustomReport
{
    /// <summary>
    /// header text element in a report: a footer text element but for its Type
    /// </summary>
    [Serializable]
    public class HeaderTextElement : FooterTextElement, IDocumentElement
    {
        public new DocElementType Type
        {
            get
            {
                return DocElementType.HeaderText;
            }
        }
    }
}
