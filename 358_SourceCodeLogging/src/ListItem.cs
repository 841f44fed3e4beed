/*
 * Pairs an integer ID with display text; ToString returns only the text, so anything that shows
 * items through ToString displays the text and never the ID.
 */
namespace SourceCode.Logging
{
    public class ListItem
    {
        public int m_ID;
        /// <summary>
        /// Initialized so that an item made with the parameterless constructor returns a non-null
        /// string from ToString.
        /// </summary>
        public string m_Text="";

        public ListItem()
	    {
	    }
      
		public ListItem(int ItemID, string ItemText)
	    {
            m_ID = ItemID;
            m_Text = ItemText;
        }

        public int ID
	    {
            get {return m_ID;}
            set {m_ID = value;}
        }

        public string Text
	    {
		    get {return m_Text;}
		    set {m_Text = value;}
	    }
	   
        public override string ToString()
        {
            return m_Text;
        }
    }
}
