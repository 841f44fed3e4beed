namespace SourceCode.Install.Package.Notes
{
   /// <summary>
   /// Note holds a note, to display various note information.
   /// </summary>
   public class Note
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="Note"/> class.
      /// </summary>
      public Note()
      {
         this.Content = new System.Collections.Generic.List<string>();
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Note"/> class.
      /// </summary>
      /// <param name="title">The note title.</param>
      public Note(string title)
      {
         this.Title = title;
         this.Content = new System.Collections.Generic.List<string>();
      }

      /// <summary>
      /// Gets or sets the note content.
      /// </summary>
      /// <value>The content.</value>
      public System.Collections.Generic.List<string> Content
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the title.
      /// </summary>
      /// <value>The title.</value>
      public string Title
      {
         get;
         set;
      }

      /// <summary>
      /// Loads the Note from a Component's XmlNode.
      /// </summary>
      /// <param name="node">The node.</param>
      /// <returns>Note.</returns>
      public static Note Load(System.Xml.XmlNode node)
      {
         // Throws a NullReferenceException when the node has no title attribute, and the same
         // applies to a Line without a text attribute.
         var result = new Note { Title = node.Attributes["title"].Value };

         // Only Line elements under a Content child are read, in document order. A note saved with
         // no lines has no Content element and loads with an empty list.
         foreach (System.Xml.XmlNode line in node.SelectNodes("Content/Line"))
         {
            result.Content.Add(line.Attributes["text"].Value);
         }

         return result;
      }

      /// <summary>
      /// Adds a new line to the end of the content.
      /// </summary>
      /// <param name="message">The message.</param>
      /// <param name="messageArgs">The message arguments used when building the message.</param>
      public void AddLine(string message, params object[] messageArgs)
      {
         // The message follows string.Format rules, so literal braces in it must be doubled or the
         // call throws a FormatException.
         this.AddLine(string.Format(message, messageArgs));
      }

      /// <summary>
      /// Adds a new line to the end of the content.
      /// </summary>
      /// <param name="message">The message.</param>
      public void AddLine(string message)
      {
         // Duplicate lines are dropped silently, so the content never holds the same text twice. A
         // repeated message keeps only its first position.
         if (!this.Content.Contains(message))
         {
            this.Content.Add(message);
         }
      }

      /// <summary>
      /// Saves the specified note.
      /// </summary>
      /// <param name="note">The note.</param>
      /// <returns>XmlNode.</returns>
      public static System.Xml.XmlNode Save(Note note)
      {
         // Each call builds its own document, so the returned node belongs to that document.
         // Another document must import it before appending it.
         System.Xml.XmlDocument d = new System.Xml.XmlDocument();
         d.LoadXml("<Note />");
         d.DocumentElement.Attributes.Append(d.CreateAttribute("title"));
         d.DocumentElement.Attributes["title"].Value = note.Title;
         // The Content element is written only when there is at least one line, which matches what
         // Load accepts.
         if (note.Content.Count > 0)
         {

            System.Xml.XmlNode content = d.CreateElement("Content");
            d.DocumentElement.AppendChild(content);

            foreach (string line in note.Content)
            {
               System.Xml.XmlNode l = d.CreateElement("Line");
               l.Attributes.Append(d.CreateAttribute("text"));
               l.Attributes["text"].Value = line;
               content.AppendChild(l);
            }
         }

         return d.DocumentElement;
      }

      /// <summary>
      /// Loads the notes.
      /// </summary>
      /// <param name="node">The node.</param>
      /// <returns>The list of notes.</returns>
      public static System.Collections.Generic.List<Note> LoadNote(System.Xml.XmlNode node)
      {
         var result = new System.Collections.Generic.List<Note>();

         // The path is relative to the given node, so pass the parent of the Notes element and not
         // the Notes element itself.
         foreach (System.Xml.XmlNode n in node.SelectNodes("Notes/Note"))
         {
            result.Add(Note.Load(n));
         }

         return result;
      }
   }
}
