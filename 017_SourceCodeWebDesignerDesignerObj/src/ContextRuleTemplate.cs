/*
 * Describes one field or value a context rule can use: name, title, type, resolver class, image,
 * an optional lookup list and display settings. Instances come from plain values, or from a Field
 * XML element read by Init, which also keeps the element text so Clone can parse it again.
 * ContextRule builds these from its own XML and writes Type, ResolverClass, Name, Title and
 * ExtraData back in the tilde-joined order that GetHtmlDragData returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
   public class ContextRuleTemplate
   {
      string _name = string.Empty;
      string _title = string.Empty;
      string _type = string.Empty;
      string _xml = string.Empty;
      string _extraData = string.Empty;
      string _resolver = string.Empty;
      string _plugin = string.Empty;
      string _contextType = string.Empty;
      string _specialTitle = string.Empty;
      string _displayType = string.Empty;
      string _destinationType = string.Empty;
      string _imageName = string.Empty;
      string _deleteType = string.Empty;
      string _defaultValue = string.Empty;
      string _textSuffix = string.Empty;
      Dictionary<string, string> _lookups;

      /// <summary>
      /// This is used for the definition of ContextRule "Fields" and "Values".
      /// </summary>
      /// <param name="name">Name of the field</param>
      /// <param name="title">Title of the field.</param>
      public ContextRuleTemplate(string name, string title, string displayType, string destinationType, string type, string contextType, string imageName, string extraData, string resolver)
      {
         // Leaves the lookup dictionary unset, so Lookups returns null for instances made here.
         // The XML also stays empty, which makes Clone use this constructor again.
         _name = name;
         _title = title;
         _displayType = displayType;
         _destinationType = destinationType;
         _type = type;
         _contextType = contextType;
         _imageName = imageName;
         _extraData = extraData;
         _resolver = resolver;

      }

      /// <summary>
      /// An empty or null xml leaves every field at its default and ignores resolverClass and
      /// imageName. Otherwise the text must be well-formed or XDocument.Parse throws.
      /// </summary>
      public ContextRuleTemplate(string resolverClass, string imageName, string xml)
      {
         _lookups = new Dictionary<string, string>();

         if (!string.IsNullOrEmpty(xml))
         {
            XDocument doc = XDocument.Parse(xml);

            Init(resolverClass, imageName, doc.Root);
         }

      }

      public ContextRuleTemplate(string resolverClass, string imageName, XElement element)
      {
         _lookups = new Dictionary<string, string>();
         Init(resolverClass, imageName, element);
      }

      /// <summary>
      /// Name, Title, Type and ExtraData must each appear exactly once or Single throws, and the
      /// other elements are optional. When ReplaceXml calls this on an existing instance,
      /// DefaultValue and the suffix text reset to empty. Absent DelType, Plugin, ContextType,
      /// SpecialTitle, DisplayType and DestinationType keep their old values, and new lookups are
      /// added to the existing dictionary.
      /// </summary>
      private void Init(string resolverClass, string imageName, XElement element)
      {

         // The argument is only a fallback that a Resolver element overrides.
         _resolver = resolverClass;
         // Kept so Clone can recreate the template by parsing this text.
         _xml = element.ToString();

         _name = element.Elements().Where(tmp => tmp.Name == "Name").Single().Value;
         _title = element.Elements().Where(tmp => tmp.Name == "Title").Single().Value;
         _type = element.Elements().Where(tmp => tmp.Name == "Type").Single().Value;
         _defaultValue = element.Element("DefaultValue") != null ? element.Element("DefaultValue").Value : string.Empty;
         _textSuffix = element.Element("SufText") != null ? element.Element("SufText").Value : string.Empty;
         if(element.Element("Resolver") != null)
         {
             _resolver = element.Element("Resolver").Value;
         }
         string _extraData = element.Elements().Where(tmp => tmp.Name == "ExtraData").Single().Value;

         this._extraData = _extraData;

         if (element.Element("DelType") != null)
         {
            _deleteType = element.Element("DelType").Value;
         }

         // An Image element takes precedence over the imageName argument.
         _imageName = element.Elements().Where(tmp => tmp.Name == "Image").Count() > 0 ? element.Elements().Where(tmp => tmp.Name == "Image").Single().Value : imageName;



         if (element.Elements().Where(tmp => tmp.Name == "Lookup").Count() > 0)
         {
            foreach (var item in element.Elements().Where(tmp => tmp.Name == "Lookup").Single().Elements())
            {
               string value = item.Elements().Where(tmp => tmp.Name == "Value").Single().Value;

               // Keys are the lookup values, and a repeated value keeps the text it was first
               // added with.
               if (!_lookups.ContainsKey(value))
                  _lookups.Add(value, item.Elements().Where(tmp => tmp.Name == "Text").Single().Value);

            }
         }

         // If there is plugin information add it.
         if (element.Elements().Where(tmp => tmp.Name == "Plugin").Count() > 0)
         {
            // Stores the whole Plugin element as XML text, not just its inner value.
            _plugin = element.Elements().Where(tmp => tmp.Name == "Plugin").Single().ToString();
         }
         if (element.Elements().Count(tmp => tmp.Name == "ContextType") > 0)
         {
            _contextType = element.Elements().Where(tmp => tmp.Name == "ContextType").Single().Value;
         }
         if (element.Elements().Count(tmp => tmp.Name == "SpecialTitle") > 0)
         {
            _specialTitle = element.Elements().Where(tmp => tmp.Name == "SpecialTitle").Single().Value;
         }

         if (element.Elements().Count(tmp => tmp.Name == "DisplayType") > 0)
            _displayType = element.Elements().Where(tmp => tmp.Name == "DisplayType").Single().Value;
         if (element.Elements().Count(tmp => tmp.Name == "DestinationType") > 0)
            _destinationType = element.Elements().Where(tmp => tmp.Name == "DestinationType").Single().Value;

      }

      public string Xml
      {
         get
         {
            return _xml;
         }
      }

      public string ContextType
      {
         get
         {
            return _contextType;
         }
      }
      #region public properties

      public string Name
      {
         get
         {
            return _name;
         }
         set
         {
            _name = value;
         }
      }

      public string DeleteType
      {
         get
         {
            return _deleteType;
         }
      }

      public string DefaultValue
      {
         get
         {
            return _defaultValue;
         }
      }
      public string SuffixText
      {
         get
         {
            return _textSuffix;
         }
      }

      public string Title
      {
         get
         {
            return _title;
         }
         set
         {
            _title = value;
         }
      }

      public virtual string Type
      {
         get
         {
            return _type;
         }
         set
         {
            _type = value;
         }
      }

      public string DisplayType
      {
         get
         {
            return _displayType;
         }

      }

      public string DestinationType
      {
         get
         {
            return _destinationType;
         }

      }

      public string PluginXml
      {
         get
         {
            return _plugin;
         }

      }

      public string ImageName
      {
         get
         {
            return _imageName;
         }
         set
         {
            _imageName = value;
         }
      }

      public string SpecialTitle
      {
         get
         {
            return _specialTitle;
         }

      }

      public Dictionary<string, string> Lookups
      {
         get
         {
            return _lookups;
         }
      }

      public string ResolverClass
      {
         get
         {
            return _resolver;
         }
      }

      public string ExtraData
      {
         get
         {
            return _extraData;
         }
      }
      #endregion


      /// <summary>
      /// Joins five fields as Type~ResolverClass~Name~Title~ExtraData, the order ContextRule.GetXml
      /// writes and the ContextRule XML constructor splits on.
      /// </summary>
      public string GetHtmlDragData()
      {
         return _type + "~" + _resolver + "~" + _name + "~" + _title + "~" + _extraData;
      }

      /// <summary>
      /// Compares seven properties with ordinal string equality, so Title, ImageName, SpecialTitle,
      /// DeleteType, lookups and plugin XML do not affect the result. A null argument throws
      /// NullReferenceException.
      /// </summary>
      public bool IsTheSameAs(ContextRuleTemplate contextRuleTemplate)
      {
         if (Name == contextRuleTemplate.Name &&
            Type == contextRuleTemplate.Type &&
            ResolverClass == contextRuleTemplate.ResolverClass &&
            ExtraData == contextRuleTemplate.ExtraData &&
            DisplayType == contextRuleTemplate.DisplayType &&
            DestinationType == contextRuleTemplate.DestinationType &&
            ContextType == contextRuleTemplate.ContextType)
            return true;
         else
            return false;
      }

      /// <summary>
      /// Rebuilds from the stored XML when there is any, so the copy gets its own parsed lookup
      /// dictionary; otherwise it rebuilds from the field values. Title and Type are then copied
      /// because their setters may have changed them after parsing.
      /// </summary>
      public ContextRuleTemplate Clone()
      {
         var newTempl = string.IsNullOrEmpty(_xml)
            ? new ContextRuleTemplate(_name, _title, _displayType, _destinationType, _type, _contextType, _imageName, _extraData, _resolver)
            : new ContextRuleTemplate(_resolver, _imageName, _xml);
         newTempl.Title = this.Title;
         newTempl.Type = this.Type;

         return newTempl;
      }

      /// <summary>
      /// Re-runs Init on this same instance, with the reset-or-keep behaviour described there.
      /// </summary>
      public void ReplaceXml(string resolverClass, string imageName, string newXml)
      {
         Init(resolverClass, imageName, XDocument.Parse(newXml).Root);
      }
   }
}
