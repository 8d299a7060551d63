namespace CustomReport.Commands
{
    /// <summary>
    /// the command to create a new page to draw text, image ,table
    /// </summary>
    internal class NewPageCmd:CommandBase
    {
        /// <summary>
        /// Page break command. It holds no resources, so disposing it only disposes its drawing
        /// children.
        /// </summary>
        private bool _inserted;                              //is this page inserted in the page sequence
        private bool _autoAdd;                                //if draw over bottom area of this page, automatically add a new page

        public NewPageCmd()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves AutoAdd false.
        /// </summary>
        public NewPageCmd(bool autoAdd)
        {
            _autoAdd = autoAdd;
        }
       public bool Inserted
       {
           get
           {
               return _inserted;
           }
           set
           {
               _inserted = value;
           }
       }

       public bool AutoAdd
       {
           get
           {
               return _autoAdd;
           }
           set
           {
               _autoAdd = value;
           }
       }
    }
}
