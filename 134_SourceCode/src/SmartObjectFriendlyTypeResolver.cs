/*
 * Maps a lowercase SmartObject property type name to its localized display label from the
 * SmartObjects_contextMenus resources. The class holds no state, so one instance can serve any
 * number of lookups.
 */
using System;

public class SmartObjectFriendlyTypeResolver
{
	public SmartObjectFriendlyTypeResolver()
	{
	}

    public String GetFriendlyType(String type)
    {
        // Matching is case-sensitive, so a null, unknown or differently cased name such as "Text"
        // falls back to the text label. "hyperlink" uses the Link resource.
        switch (type)
        {
            case "text":
                return Resources.SmartObjects_contextMenus.propTypesText;
            case "number":
                return Resources.SmartObjects_contextMenus.propTypesNumber;
            case "autonumber":
                return Resources.SmartObjects_contextMenus.propTypesAutonumber;
            case "decimal":
                return Resources.SmartObjects_contextMenus.propTypesDecimal;
            case "datetime":
                return Resources.SmartObjects_contextMenus.propTypesDatetime;
            case "memo":
                return Resources.SmartObjects_contextMenus.propTypesMemo;
            case "yesno":
                return Resources.SmartObjects_contextMenus.propTypesYesno;
            case "image":
                return Resources.SmartObjects_contextMenus.propTypesImage;
            case "file":
                return Resources.SmartObjects_contextMenus.propTypesFile;
            case "multivalue":
                return Resources.SmartObjects_contextMenus.propTypesMultivalue;
            case "hyperlink":
                return Resources.SmartObjects_contextMenus.propTypesLink;
            case "autoguid":
                return Resources.SmartObjects_contextMenus.propTypesAutoGuid;
            case "guid":
                return Resources.SmartObjects_contextMenus.propTypesGuid;
            default:
                return Resources.SmartObjects_contextMenus.propTypesText;
        }
    }
}
