/*
 * Provides extension methods that turn the category, forms and SmartObject library types into this
 * assembly's wrappers, each by calling the matching wrapper constructor. The wrappers call these
 * helpers themselves whenever they return a nested object, so a lookup on one wrapper yields
 * another wrapper rather than a raw library type. No wrapper instance is cached or reused.
 */
using System;
using SourceCode.Categories.Client;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Framework.SmartForms;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    /// <summary>
    /// Extension class helping to convert wrapper classes to wrapped classes.
    /// </summary>
    public static class WrapperConvrsionHelper
    {
        public static CategoryCollectionWrapper ToCategoryCollectionWrapper(this CategoryCollection categoryCollection) { return new CategoryCollectionWrapper(categoryCollection); }
        /// <summary>
        /// Uses deferred LINQ Select, so no wrapper exists until enumeration. Enumerating twice
        /// builds two separate sets of wrappers over the Category objects the collection yields.
        /// </summary>
        public static IEnumerable<ICategoryWrapper> ToCategoryWrapperList(this CategoryCollection categoryCollection) { return categoryCollection.Select(x => x.ToCategoryWrapper()); }
        public static CategoryDataCollectionWrapper ToCategoryDataCollectionWrapper(this CategoryDataCollection categoryDataCollection) { return new CategoryDataCollectionWrapper(categoryDataCollection); }
        /// <summary>
        /// Deferred in the same way as ToCategoryWrapperList, creating one new CategoryDataWrapper
        /// per item on each enumeration.
        /// </summary>
        public static IEnumerable<ICategoryDataWrapper> ToCategoryDataWrapperList(this CategoryDataCollection categoryDataCollection) { return categoryDataCollection.Select(x => x.ToCategoryDataWrapper()); }
        public static ICategoryDataWrapper ToCategoryDataWrapper(this CategoryData categoryData) { return new CategoryDataWrapper(categoryData); }
        public static CategoryManagerWrapper ToCategoryManagerWrapper(this CategoryManager categoryManager) { return new CategoryManagerWrapper(categoryManager); }
        public static CategoryWrapper ToCategoryWrapper(this Category category) { return new CategoryWrapper(category); }
        /// <summary>
        /// Array.ConvertAll builds the new array immediately. For example, three Category objects
        /// give three CategoryWrapper objects in the same order.
        /// </summary>
        public static CategoryWrapper[] ToCategoryWrapperArray(this Category[] categories) { return Array.ConvertAll(categories, x => x.ToCategoryWrapper()); }
        public static CategoryServerWrapper ToCategoryServerWrapper(this CategoryServer categoryServer) { return new CategoryServerWrapper(categoryServer); }
        public static FormsManagerWrapper ToFormsManagerWrapper(this FormsManager formsManager) { return new FormsManagerWrapper(formsManager); }
        /// <summary>
        /// Returns a SmartObjectManagementServerWrapper, the type FormsServiceProvider registers
        /// for ISmartObjectManagementServerWrapper.
        /// </summary>
        public static SmartObjectManagementServerWrapper ToSmartObjectManagementServer(this SmartObjectManagementServer smartObjectManagementServer) { return new SmartObjectManagementServerWrapper(smartObjectManagementServer); }
    }
}
