/*
 * Holds one error-mapping entry: a replacement message and an optional callback, with Item1 and
 * Item2 exposed under readable names.
 */
using System;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;
using RestSharp;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    #region Helper

    public class ValueTuple : Tuple<string, Func<IServicePackage, IRestResponse, IServicePackage>>
    {
        public ValueTuple(string newMessage, Func<IServicePackage, IRestResponse, IServicePackage> callback) : base(newMessage, callback)
        {
        }

        public string NewMessage => Item1;

        /// <summary>
        /// When set, MapErrorMessage returns this callback's result and ignores NewMessage;
        /// otherwise NewMessage becomes the error.
        /// </summary>
        public Func<IServicePackage, IRestResponse, IServicePackage> Callback => Item2;
    }

    #endregion
}
