/*
 * Maps a SmartObject property type to the matching SmartObjectItemTypes member. One overload takes
 * the client PropertyType enum and the other takes the type's name as a string. Both start from
 * @default and keep it when no case matches, so they never throw for an unknown type. The two
 * overloads differ on decimal: the enum gives @decimal while the name gives number.
 */
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartObjectResult;
using System;
using SourceCode.SmartObjects.Client;
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
   public static class SmartObjectItemTypesConverter
   {
      public static SmartObjectItemTypes FromSmartObjectPropertyType(PropertyType type)
      {
         // Starting at @default means an unmatched value still returns a valid member instead of
         // needing an error path.
         SmartObjectItemTypes sObjPropTypes = SmartObjectItemTypes.@default;
         switch (type)
         {
            case PropertyType.AutoGuid:
               sObjPropTypes = SmartObjectItemTypes.autoGuid;
               break;
            case PropertyType.Autonumber:
               sObjPropTypes = SmartObjectItemTypes.autoNumber;
               break;
            case PropertyType.Date:
               sObjPropTypes = SmartObjectItemTypes.date;
               break;
            case PropertyType.DateTime:
               sObjPropTypes = SmartObjectItemTypes.dateTime;
               break;
            // Decimal keeps its own @decimal item type here, whereas the string overload maps
            // "decimal" to number.
            case PropertyType.Decimal:
               sObjPropTypes = SmartObjectItemTypes.@decimal;
               break;
            case PropertyType.File:
               sObjPropTypes = SmartObjectItemTypes.file;
               break;
            case PropertyType.Guid:
               sObjPropTypes = SmartObjectItemTypes.guid;
               break;
            case PropertyType.Hyperlink:
               sObjPropTypes = SmartObjectItemTypes.hyperlink;
               break;
            case PropertyType.Image:
               sObjPropTypes = SmartObjectItemTypes.image;
               break;
            case PropertyType.Memo:
               sObjPropTypes = SmartObjectItemTypes.memo;
               break;
            case PropertyType.MultiValue:
               sObjPropTypes = SmartObjectItemTypes.multivalue;
               break;
            case PropertyType.Number:
               sObjPropTypes = SmartObjectItemTypes.number;
               break;
            case PropertyType.Text:
               sObjPropTypes = SmartObjectItemTypes.text;
               break;
            case PropertyType.Time:
               sObjPropTypes = SmartObjectItemTypes.time;
               break;
            case PropertyType.Xml:
               sObjPropTypes = SmartObjectItemTypes.xml;
               break;
            case PropertyType.YesNo:
               sObjPropTypes = SmartObjectItemTypes.yesNo;
               break;
         }

         return sObjPropTypes;
      }
      /// <summary>
      /// Uses the same mapping keyed by type name; lowering the name with ToLowerInvariant makes
      /// matching case-insensitive, so "DateTime" becomes "datetime" and yields dateTime. A null
      /// argument throws on that call before any case is tested.
      /// </summary>
      public static SmartObjectItemTypes FromSmartObjectPropertyType(string type)
      {
         SmartObjectItemTypes sObjPropTypes = SmartObjectItemTypes.@default;
         switch (type.ToLowerInvariant())
         {
            case "autoguid":
               sObjPropTypes = SmartObjectItemTypes.autoGuid;
               break;
            case "autonumber":
               sObjPropTypes = SmartObjectItemTypes.autoNumber;
               break;
            case "date":
               sObjPropTypes = SmartObjectItemTypes.date;
               break;
            case "datetime":
               sObjPropTypes = SmartObjectItemTypes.dateTime;
               break;
            // The name "decimal" maps to number, so for decimal this overload and the enum
            // overload return different members.
            case "decimal":
               sObjPropTypes = SmartObjectItemTypes.number;
               break;
            case "file":
               sObjPropTypes = SmartObjectItemTypes.file;
               break;
            case "guid":
               sObjPropTypes = SmartObjectItemTypes.guid;
               break;
            case "hyperlink":
               sObjPropTypes = SmartObjectItemTypes.hyperlink;
               break;
            case "image":
               sObjPropTypes = SmartObjectItemTypes.image;
               break;
            case "memo":
               sObjPropTypes = SmartObjectItemTypes.memo;
               break;
            case "multivalue":
               sObjPropTypes = SmartObjectItemTypes.multivalue;
               break;
            case "number":
               sObjPropTypes = SmartObjectItemTypes.number;
               break;
            case "text":
               sObjPropTypes = SmartObjectItemTypes.text;
               break;
            case "time":
               sObjPropTypes = SmartObjectItemTypes.time;
               break;
            case "xml":
               sObjPropTypes = SmartObjectItemTypes.xml;
               break;
            case "yesno":
               sObjPropTypes = SmartObjectItemTypes.yesNo;
               break;
            // Names that match no case keep @default rather than raising an error, so the caller
            // cannot tell an unknown name apart from a type that maps to @default.
            default:
               break;
         }

         return sObjPropTypes;
      }
   }
}
