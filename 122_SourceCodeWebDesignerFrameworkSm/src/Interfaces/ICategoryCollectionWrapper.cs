/*
 * Defines an abstraction over a category collection: look up categories by name, by CategoryId or
 * integer id, get the root category, and write the set to XML.
 */
using SourceCode.Categories.Client;
using System.Xml;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface ICategoryCollectionWrapper
    {
        ICategoryWrapper this[string name] { get; }

        ICategoryWrapper GetCategoryById(CategoryId categoryId);
        ICategoryWrapper GetCategoryById(int id);
        ICategoryWrapper GetRootCategory();
        string ToXml(bool isComplete);
        XmlDocument ToXmlDocument(bool isComplete);
    }
}
