/*
 * Internal contract for navigation scheme data in which both Save and Create return a Guid, plus
 * deletion, default selection and visibility changes by id.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management
{
    internal interface INavigationSchemeDataRepository
    {
        IList<NavigationSchemeData> List(NavigationSchemeData filter);
        NavigationSchemeData Load(Guid id);
        Guid Save(NavigationSchemeData navigationSchemeData);
        Guid Create(NavigationSchemeData navigationSchemeData);
        void Delete(Guid id);
        void SetDefaultItem(Guid id);
        void SetItemVisible(Guid id, bool visible);
    }
}
