/*
 * Keeps camelCase property names but leaves dictionary keys untouched, so a key "TenantId"
 * serializes as "TenantId", not "tenantId".
 */
using Newtonsoft.Json.Serialization;
using System;

namespace PrileFen.App.Common.Application
{
    internal class CamelCaseContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonDictionaryContract CreateDictionaryContract(Type objectType)
        {
            var dictionaryContract = base.CreateDictionaryContract(objectType);
            dictionaryContract.DictionaryKeyResolver = propertyName => propertyName;
            return dictionaryContract;
        }
    }
}
