/*
 * Builds an HTML preview of one page of a survey and exposes it as a SmartObject read method.
 * GeneratePreview calls GetSurveyData, which runs a stored procedure with the AppHeaderID and
 * CurrentPage property values and returns one result set of question rows and a second one holding
 * the page count. For each question row it appends a label row, an optional description row and an
 * input control. GetControlHTML picks the control template, and GetControlOptionHTML picks the
 * template repeated once per lookup value to fill the control's [{Options}] placeholder. The
 * templates are readonly strings whose [{...}] placeholders are filled with string Replace and new
 * GUIDs, and the method writes HTMLPreview and TotalPages back onto the same instance it returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Transactions;
using System.Data;

using SourceCode.SmartObjects;
using SourceCode.SmartObjects.Services;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Management;

using SourceCode.Data;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// Registers the class as a SmartObject service object; its public properties carry the
    /// method's input and output values, so a single instance holds both the request and the result
    /// of one GeneratePreview call.
    /// </summary>
    [ServiceObject("SurveyPreview", "Survey Preview", "Survey Preview")]
    public class SurveyPreview
    {
        #region Question HTML

        /// <summary>
        /// Label row for a required question: bold text with a red left border. GeneratePreview
        /// fills [{Question}] and [{Name}] with the HTML-encoded question name, [{TableGUID}] with
        /// the id shared by the whole preview table, and [{RowGUID}], [{tdGUID}] and [{SpanGUID}]
        /// with new GUIDs.
        /// </summary>
        readonly string _requiredQuestion = "<tr id=\"[{RowGUID}]\"><td id=\"[{tdGUID}]\" class=\"editor-cell droptarget\" colspan=\"4\"><span id=\"[{TableGUID}]_[{SpanGUID}]\" name=\"[{Name}] Data Label\" class=\"SFC SourceCode-Forms-Controls-Web-DataLabel LabelWrap\" style=\"width:100%;border-left-style:solid;border-left-width:2px;border-left-color:#ff0000;font-weight:Bold;font-style:normal;font-size:9pt;padding-left:5px;\" data-options=\"{&quot;dataType&quot;:&quot;text&quot;,&quot;literalval&quot;:false,&quot;style&quot;:&quot;\\u003cStyles\\u003e\\u003cStyle IsDefault=\\&quot;True\\&quot;\\u003e\\u003cBorder\\u003e\\u003cLeft\\u003e\\u003cStyle\\u003eSolid\\u003c/Style\\u003e\\u003cColor\\u003e#ff0000\\u003c/Color\\u003e\\u003cWidth\\u003e2px\\u003c/Width\\u003e\\u003c/Left\\u003e\\u003c/Border\\u003e\\u003cFont\\u003e\\u003cSize\\u003e9pt\\u003c/Size\\u003e\\u003cStyle\\u003eNormal\\u003c/Style\\u003e\\u003cWeight\\u003eBold\\u003c/Weight\\u003e\\u003c/Font\\u003e\\u003cPadding\\u003e\\u003cLeft\\u003e5px\\u003c/Left\\u003e\\u003c/Padding\\u003e\\u003c/Style\\u003e\\u003c/Styles\\u003e&quot;}\" title=\"[{Question}]\">[{Question}]</span></td></tr>";
        /// <summary>
        /// Label row for an optional question; the same placeholders as the required template,
        /// filled the same way, but the text is bold only, without the red left border.
        /// </summary>
        readonly string _optionalQuestion = "<tr id=\"[{RowGUID}]\"><td id=\"[{tdGUID}]\" class=\"editor-cell droptarget\" colspan=\"4\"><span id=\"[{TableGUID}]_[{SpanGUID}]\" name=\"[{Name}] Data Label\" class=\"SFC SourceCode-Forms-Controls-Web-DataLabel LabelWrap\" style=\"width:100%;font-weight:Bold;font-style:normal;font-size:9pt;\" data-options=\"{&quot;dataType&quot;:&quot;text&quot;,&quot;literalval&quot;:false,&quot;style&quot;:&quot;\\u003cStyles\\u003e\\u003cStyle IsDefault=\\&quot;True\\&quot;\\u003e\\u003cFont\\u003e\\u003cSize\\u003e9pt\\u003c/Size\\u003e\\u003cStyle\\u003eNormal\\u003c/Style\\u003e\\u003cWeight\\u003eBold\\u003c/Weight\\u003e\\u003c/Font\\u003e\\u003c/Style\\u003e\\u003c/Styles\\u003e&quot;}\" title=\"[{Question}]\">[{Question}]</span></td></tr>";
        /// <summary>
        /// Row that shows a question's description under its label; it is used only when the
        /// Description column is not empty, and [{Description}] is filled with the HTML-encoded
        /// description text.
        /// </summary>
        readonly string _questionDescription = "<tr id=\"[{RowGUID}]\"><td id=\"[{tdGUID}]\" class=\"editor-cell droptarget\" colspan=\"4\"><span id=\"[{TableGUID}]_[{SpanGUID}]\" name=\"[{Name}] Description Data Label\" class=\"SFC SourceCode-Forms-Controls-Web-DataLabel LabelWrap\" title=\"[{Description}]\" style=\"width:100%;\" data-options=\"{&quot;dataType&quot;:&quot;text&quot;,&quot;literalval&quot;:false,&quot;text&quot;:&quot;[{Description}]&quot;,&quot;style&quot;:&quot;\\u003cStyles>\\u003cStyle IsDefault=\\&quot;True\\&quot;/\\u003e\\u003c/Styles\\u003e&quot;}\">[{Description}]</span></td></tr>";
        
        #region Advanced CheckBox
        
        /// <summary>
        /// One check box in a vertical list. [{GUID}] and [{ItemCount}] together form the input id
        /// and the label's for attribute, so each item gets a distinct id and a click on the label
        /// reaches its own box; [{Option}] supplies the title, value and visible text.
        /// </summary>
        readonly string _checkBoxVertical = "<div class=\"multi-select-box-list-item\" title=\"\"><label class=\"input-control checkbox\" title=\"[{Option}]\" id=\"[{GUID}]_checkBoxItem_[{ItemCount}]_base\" for=\"[{GUID}]_checkBoxItem_[{ItemCount}]\"><input type=\"checkbox\" id=\"[{GUID}]_checkBoxItem_[{ItemCount}]\" class=\"input-control sc \" tabindex=\"null\" value=\"[{Option}]\" ischanged=\"false\"><span class=\"input-control-img\"/></span><span class=\"input-control-text\">[{Option}]</span></label></div>";
        /// <summary>
        /// One check box in a horizontal list; each item carries its own stack div with data-stack
        /// set to the item index. Its ids take only [{ItemCount}] from the caller, so the [{GUID}]
        /// replacement made in GeneratePreview leaves this template unchanged.
        /// </summary>
        readonly string _checkBoxHorizontal = "<div class=\"stack\" data-stack=\"[{ItemCount}]\"><div class=\"multi-select-box-list-item\" title=\"\"><label class=\"input-control checkbox\" title=\"[{Option}]\" id=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_1ba7ec61-4e7b-1cd0-6797-df2947e76ac1_checkBoxItem_[{ItemCount}]_base\" for=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_1ba7ec61-4e7b-1cd0-6797-df2947e76ac1_checkBoxItem_[{ItemCount}]\"><input type=\"checkbox\" id=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_1ba7ec61-4e7b-1cd0-6797-df2947e76ac1_checkBoxItem_[{ItemCount}]\" class=\"input-control sc \" tabindex=\"0\" value=\"[{Option}]\"><span class=\"input-control-img\"></span><span class=\"input-control-text\">[{Option}]</span></label></div></div>";
        /// <summary>
        /// Wrapper for a horizontal check box list; the joined items replace [{Options}] directly
        /// inside stack-container, and each item supplies its own stack div.
        /// </summary>
        readonly string _checkBoxListHorizontal = "<tr id=\"[{RowGUID}]\"><td id=\"[{tdGUID}]\" class=\"editor-cell droptarget\" colspan=\"4\" style=\"width:100%;\"><div class=\"input-control text-input  control-group-container\" style=\"width:100%;\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"/><div class=\"input-control-t-c\"/><div class=\"input-control-t-r\"/></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"/><div class=\"input-control-m-c\" style=\"border-style: none;\"><div class=\"input-control-wrapper multi-select-outer-panel borderless watermark-hidden\" id=\"[{PanelGUID}]_MultiSelectPanel\"><div class=\"stack-container\">[{Options}]<div class=\"input-control-watermark\" style=\"display: none;\">No items to display</div></div></div><div class=\"input-control-m-r\"/></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"/><div class=\"input-control-b-c\"/><div class=\"input-control-b-r\"/></div></div></td></tr>";
        /// <summary>
        /// Wrapper for a vertical check box list; every item goes inside a single stack div with
        /// data-set 0, so the items stack in one column. It is paired with the vertical item
        /// template.
        /// </summary>
        readonly string _checkBoxListVertical = "<tr id=\"5feebc59-ddf6-4e73-b4c8-063c00bae730\"><td id=\"8d053ee4-51bf-4fe8-83cc-af6138c90635\" class=\"editor-cell droptarget\" colspan=\"4\" style=\"width:25%;\"><div class=\"input-control text-input  control-group-container\" style=\"width:100%;\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"/><div class=\"input-control-t-c\"/><div class=\"input-control-t-r\"/></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"/><div class=\"input-control-m-c\" style=\"border-style: none;\"><div class=\"input-control-wrapper multi-select-outer-panel borderless watermark-hidden\" id=\"53884542-05f9-4a21-a233-bf8bf96888ca_cdc71573-fc98-416e-a41b-abedd2b79461_MultiSelectPanel\"><div class=\"stack-container\"><div class=\"stack\" data-set=\"0\">[{Options}]</div><div class=\"input-control-watermark\" style=\"display: none;\">No items to display</div></div></div><div class=\"input-control-m-r\"/></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"/><div class=\"input-control-b-c\"/><div class=\"input-control-b-r\"/></div></div></td></tr>";
        
        #endregion

        #region Advanced RadioButton

        /// <summary>
        /// One radio button in a vertical list; [{GUID}] and [{ItemCount}] fill the input id, the
        /// label's for attribute and the name attribute, and [{Option}] fills the title, value and
        /// visible text.
        /// </summary>
        readonly string _radiobuttonVertical = "<div class=\"multi-select-box-list-item\" title=\"\"><label class=\"input-control radio\" title=\"[{Option}]\" id=\"[{GUID}]_51fe2751-8da8-4c66-9626-97cd2a86a05a_radioButtonItem_[{ItemCount}]_base\" for=\"[{GUID}]_51fe2751-8da8-4c66-9626-97cd2a86a05a_radioButtonItem_[{ItemCount}]\"><input type=\"radio\" id=\"[{GUID}]_51fe2751-8da8-4c66-9626-97cd2a86a05a_radioButtonItem_[{ItemCount}]\" class=\"input-control sc \" tabindex=\"-1\" value=\"[{Option}]\" name=\"[{GUID}]_51fe2751-8da8-4c66-9626-97cd2a86a05a_radioButtonGroup\"><span class=\"input-control-img\"/></span><span class=\"input-control-text\">[{Option}]</span></label></div>";
        /// <summary>
        /// One radio button in a horizontal list; the same placeholders as the vertical item,
        /// wrapped in its own stack div whose data-stack is the item index, which places each
        /// choice in its own column.
        /// </summary>
        readonly string _radiobuttonHorizontal = "<div class=\"stack\" data-stack=\"[{ItemCount}]\"><div class=\"multi-select-box-list-item\" title=\"\"><label class=\"input-control radio\" title=\"[{Option}]\" id=\"[{GUID}]_51fe2751-8da8-4c66-9626-97cd2a86a05a_radioButtonItem_[{ItemCount}]_base\" for=\"[{GUID}]_51fe2751-8da8-4c66-9626-97cd2a86a05a_radioButtonItem_[{ItemCount}]\"><input type=\"radio\" id=\"[{GUID}]_51fe2751-8da8-4c66-9626-97cd2a86a05a_radioButtonItem_[{ItemCount}]\" class=\"input-control sc \" tabindex=\"-1\" value=\"[{Option}]\" name=\"[{GUID}]_51fe2751-8da8-4c66-9626-97cd2a86a05a_radioButtonGroup\"><span class=\"input-control-img\"/></span><span class=\"input-control-text\">[{Option}]</span></label></div></div>";
        /// <summary>
        /// Wrapper for a horizontal radio button list; the joined horizontal items replace
        /// [{Options}] inside stack-container.
        /// </summary>
        readonly string _radiobuttonListHorizontal = "<tr id=\"[{RowGUID}]\"><td id=\"[{tdGUID}]\" class=\"editor-cell droptarget\" colspan=\"4\"><div class=\"input-control text-input  control-group-container\" style=\"width:100%;\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"/><div class=\"input-control-t-c\"/><div class=\"input-control-t-r\"/></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"/><div class=\"input-control-m-c\" style=\"border-style: none;\"><div class=\"input-control-wrapper multi-select-outer-panel borderless watermark-hidden\" id=\"[{SpanGUID}]_[{PanelGUID}]_MultiSelectPanel\" tabindex=\"0\"><div class=\"stack-container\">[{Options}]</div><div class=\"input-control-watermark\">No items to display</div></div></div><div class=\"input-control-m-r\"/></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"/><div class=\"input-control-b-c\"/><div class=\"input-control-b-r\"/></div></div></td></tr>";        
        /// <summary>
        /// Wrapper for a vertical radio button list; the joined vertical items go inside one stack
        /// div with data-set 0.
        /// </summary>
        readonly string _radiobuttonListVertical = "<tr id=\"[{RowGUID}]\"><td id=\"[{tdGUID}]\" class=\"editor-cell droptarget\" colspan=\"4\"><div class=\"input-control text-input  control-group-container\" style=\"width:100%;\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"/><div class=\"input-control-t-c\"/><div class=\"input-control-t-r\"/></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"/><div class=\"input-control-m-c\" style=\"border-style: none;\"><div class=\"input-control-wrapper multi-select-outer-panel borderless watermark-hidden\" id=\"[{SpanGUID}]_[{PanelGUID}]_MultiSelectPanel\" tabindex=\"0\"><div class=\"stack-container\"><div class=\"stack\" data-set=\"0\">[{Options}]</div></div><div class=\"input-control-watermark\">No items to display</div></div></div><div class=\"input-control-m-r\"/></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"/><div class=\"input-control-b-c\"/><div class=\"input-control-b-r\"/></div></div></td></tr>";
        #endregion        
        
        /// <summary>
        /// Drop-down wrapper used for lookup-style questions whose option id is none of the radio
        /// button list ids; [{Options}] receives the joined option elements.
        /// </summary>
        readonly string _dropdownList = "<tr id=\"0a8e3a87-f313-4b9a-9bfb-ade6b006eadb\"><td id=\"40704ccc-2b3f-454a-8dcf-8704afe26d9c\" class=\"editor-cell droptarget\" colspan=\"4\"><select class=\"input-control select-box dropdown-box watermark\" style=\"width: 100%;\">[{Options}]</select></td></tr>";
        /// <summary>
        /// One drop-down entry; [{Option}] fills both the value attribute and the visible text.
        /// </summary>
        readonly string _dropdownListItem = "<option value=\"[{Option}]\" >[{Option}]</option>";
        /// <summary>
        /// Markup appended between two consecutive questions: a hidden text area row followed by a
        /// row of four empty cells, which matches the four 25% columns of the preview table.
        /// </summary>
        readonly string _questionSpacer = "<tr id=\"b45f7b0c-4dc9-40e3-b120-e58d6c2516e1\"><td id=\"8c745d92-3d5e-4762-805c-90cb9489847b\" class=\"editor-cell droptarget\" colspan=\"4\"><div class=\"input-control text-input\" style=\"width:100%;display:none;\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"></div><div class=\"input-control-t-c\"></div><div class=\"input-control-t-r\"></div></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"></div><div class=\"input-control-m-c\"><div class=\"input-control-wrapper\" style=\"height:\"><textarea id=\"53884542-05f9-4a21-a233-bf8bf96888ca_4c6c8323-c996-4b99-b96f-e5a91827b097_TextArea\" tabindex=\"0\" rows=\"6\" data-options=\"{&quot;watermark&quot;:&quot;Type a value&quot;}\" style=\"\"></textarea><div class=\"input-control-watermark\">Type a value</div></div></div><div class=\"input-control-m-r\"></div></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"></div><div class=\"input-control-b-c\"></div><div class=\"input-control-b-r\"></div></div></div></td></tr><tr id=\"7902e8cf-e22a-4517-88d4-87dd2dd9a28b\"><td id=\"49424e3f-0ee3-407a-a1ce-4c463026de2b\" class=\"editor-cell droptarget\">&nbsp;</td><td id=\"102c9988-10ef-4f37-9bfc-33f9d4ab7217\" class=\"editor-cell droptarget\">&nbsp;</td><td id=\"a878a80c-a2c1-4013-b977-8af815b35023\" class=\"editor-cell droptarget\">&nbsp;</td><td id=\"3e074e38-10d6-4293-bb9d-69247d694629\" class=\"editor-cell droptarget\">&nbsp;</td></tr>";
        
        #region Text Fields

        /// <summary>
        /// Single-line text box row. It has no placeholders, so it is inserted as is, and the
        /// [{Options}] replacement in GeneratePreview does not change it.
        /// </summary>
        readonly string _textBox = "<tr id=\"0a8e3a87-f313-4b9a-9bfb-ade6b006eadb\"><td id=\"40704ccc-2b3f-454a-8dcf-8704afe26d9c\" class=\"editor-cell droptarget\" colspan=\"4\"><input id=\"53884542-05f9-4a21-a233-bf8bf96888ca_d5631d10-cfbb-42cf-8c33-0072640b89ad\" name=\"Q6R Text Box\" class=\"SFC SourceCode-Forms-Controls-Web-TextBox watermark SFE\" type=\"text\" tabindex=\"0\" value=\"Type a value\" data-options=\"{&quot;dataType&quot;:&quot;Text&quot;,&quot;waterMarkText&quot;:&quot;Type a value&quot;,&quot;style&quot;:&quot;\\u003cStyles\\u003e\\u003cStyle IsDefault=\\&quot;True\\&quot;/\\u003e\\u003c/Styles\\u003e&quot;}\"></td></tr>";
        /// <summary>
        /// Multi-line text area row, chosen only for the long-text multi-line option; it has no
        /// placeholders.
        /// </summary>
        readonly string _textArea = "<tr id =\"7b64ce78-06f5-47db-801e-ad91aabcaf43\"><td id=\"35256ece-6ea5-485b-81a6-cd9c53df9952\" class=\"editor-cell droptarget\" colspan=\"4\"><div class=\"input-control text-input\" style=\"width:100%;\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"></div><div class=\"input-control-t-c\"></div><div class=\"input-control-t-r\"></div></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"></div><div class=\"input-control-m-c\"><div class=\"input-control-wrapper\" style=\"height:\"><textarea id=\"53884542-05f9-4a21-a233-bf8bf96888ca_aeff0b68-e711-4e90-a3ca-c6db89a3bca3_TextArea\" tabindex=\"0\" rows=\"6\" data-options=\"{&quot;watermark&quot;:&quot;Type a value&quot;}\" style=\"\"></textarea><div class=\"input-control-watermark\">Type a value</div></div></div><div class=\"input-control-m-r\"></div></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"></div><div class=\"input-control-b-c\"></div><div class=\"input-control-b-r\"></div></div></div></td></tr>";

        #endregion

        /// <summary>
        /// Star rating row with five empty stars and a hidden state field; it has no placeholders
        /// and is chosen for the rating type whatever its option id.
        /// </summary>
        readonly string _starRating = "<tr id=\"24c50c22-95ae-49b9-a2d7-1736e9044d7f\"><td id=\"2e737e3d-ccfd-41fb-b760-7fb307a4f5db\" class=\"editor-cell droptarget\" colspan=\"4\"><div id=\"53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_Div\" class=\"ratingWrapper hide-browser-highlight\"><a href=\"javascript:void(0);\" tabindex=\"0\" id=\"53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_Div_A\" style=\"text-decoration:none;\"><div class=\"styling-outer-wrapper\" style=\"position:relative;display:block;\"><div class=\"styling-inner-wrapper\" style=\"display:block;\"><span id=\"53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_Div_Star_1\" class=\"ratingStar emptyRatingStar\">&nbsp;</span><span id=\"53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_Div_Star_2\" class=\"ratingStar emptyRatingStar\">&nbsp;</span><span id=\"53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_Div_Star_3\" class=\"ratingStar emptyRatingStar\">&nbsp;</span><span id=\"53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_Div_Star_4\" class=\"ratingStar emptyRatingStar\">&nbsp;</span><span id=\"53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_Div_Star_5\" class=\"ratingStar emptyRatingStar\">&nbsp;</span></div></div></a></div><input type=\"hidden\" name=\"dc3c10ca-e4f5-4015-9266-20285359e902_7eeb1343-a3ce-4d0c-a19f-a77e1399adb7_53884542-05f9-4a21-a233-bf8bf96888ca_bf9dffb0-96fb-4e38-9a83-456e027d910c$ctl10$ctl00$ctl27$53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_ClientState\" id=\"dc3c10ca-e4f5-4015-9266-20285359e902_7eeb1343-a3ce-4d0c-a19f-a77e1399adb7_53884542-05f9-4a21-a233-bf8bf96888ca_bf9dffb0-96fb-4e38-9a83-456e027d910c_ctl10_ctl00_ctl27_53884542-05f9-4a21-a233-bf8bf96888ca_01fb0d5e-6d52-4569-b58e-385f96167ac1_ClientState\" value=\"\"></td></tr>";

        #region Date & Time
        
        /// <summary>
        /// Date and time picker row at half the row width; it has no placeholders.
        /// </summary>
        readonly string _dateTimePicker = "<tr id=\"5a888f06-7411-4bfa-8566-10b1d52411d1\"><td id=\"b6410fea-7617-4f3a-838e-7f1a4f3eef1f\" class=\"editor-cell droptarget\" colspan=\"4\"><div class=\"input-control select-box lookup-box  calendar-control datetimepicker\" style=\"width:50%;\"><div class=\"styling-outer-wrapper\"><div class=\"input-control-body styling-left\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"></div><div class=\"input-control-t-c\"></div><div class=\"input-control-t-r\"></div></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"></div><div class=\"input-control-m-c styling-inner-wrapper\"><div class=\"input-control-wrapper\"><input type=\"text\" id=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_6f89f854-7247-ec9d-86a8-bd1bb448e094_TextBox\" class=\"input-control styling-font\" data-options=\"{&quot;watermark&quot;:&quot;Select a date and time&quot;}\" tabindex=\"0\"><div class=\"input-control-watermark\">Select a date and time</div></div></div><div class=\"input-control-m-r\"></div></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"></div><div class=\"input-control-b-c\"></div><div class=\"input-control-b-r\"></div></div></div><div class=\"input-control-buttons styling-right styling-inner-wrapper\"><a id=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_6f89f854-7247-ec9d-86a8-bd1bb448e094_Image\" class=\"date border-left-only calender-control-button\" href=\"javascript:;\" tabindex=\"0\"><span><span>...</span></span></a></div></div></div></td></tr>";
        /// <summary>
        /// Date-only picker row; the same layout as the date and time picker with a different
        /// watermark and class.
        /// </summary>
        readonly string _datePicker = "<tr id=\"ad0dd6e0-89e0-483d-ac3a-f3e3821bc3f6\"><td id=\"ec35b14d-b2f8-809b-7be8-6207439830a8\" class=\"editor-cell droptarget\" colspan=\"4\"><div class=\"input-control select-box lookup-box  calendar-control datepicker\" style=\"width:50%;\"><div class=\"styling-outer-wrapper\"><div class=\"input-control-body styling-left\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"></div><div class=\"input-control-t-c\"></div><div class=\"input-control-t-r\"></div></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"></div><div class=\"input-control-m-c styling-inner-wrapper\"><div class=\"input-control-wrapper\"><input type=\"text\" id=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_d1a86e6b-bdae-c5b9-cc83-aef45cecdd23_TextBox\" class=\"input-control styling-font\" data-options=\"{&quot;watermark&quot;:&quot;Select a date&quot;}\" tabindex=\"0\"><div class=\"input-control-watermark\">Select a date</div></div></div><div class=\"input-control-m-r\"></div></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"></div><div class=\"input-control-b-c\"></div><div class=\"input-control-b-r\"></div></div></div><div class=\"input-control-buttons styling-right styling-inner-wrapper\"><a id=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_d1a86e6b-bdae-c5b9-cc83-aef45cecdd23_Image\" class=\"date border-left-only calender-control-button\" href=\"javascript:;\" tabindex=\"0\"><span><span>...</span></span></a></div></div></div></td></tr>";
        /// <summary>
        /// Time-only picker row; GetControlHTML falls back to it for any date-time option that is
        /// neither date-time nor date.
        /// </summary>
        readonly string _timePicker = "<tr id=\"1809931c-9948-4d95-8285-c4da8623e580\"><td id=\"9b75f3ef-74c9-4071-a08e-ddbaa8f6f147\" class=\"editor-cell droptarget\" colspan=\"4\"><div class=\"input-control select-box lookup-box  calendar-control timepicker\" style=\"width:50%;\"><div class=\"styling-outer-wrapper\"><div class=\"input-control-body styling-left\"><div class=\"input-control-t\"><div class=\"input-control-t-l\"></div><div class=\"input-control-t-c\"></div><div class=\"input-control-t-r\"></div></div><div class=\"input-control-m\"><div class=\"input-control-m-l\"></div><div class=\"input-control-m-c styling-inner-wrapper\"><div class=\"input-control-wrapper\"><input type=\"text\" id=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_e974fcae-b969-ff96-e6e6-d0033b4e3754_TextBox\" class=\"input-control styling-font\" data-options=\"{&quot;watermark&quot;:&quot;Select a time&quot;}\" tabindex=\"0\"><div class=\"input-control-watermark\">Select a time</div></div></div><div class=\"input-control-m-r\"></div></div><div class=\"input-control-b\"><div class=\"input-control-b-l\"></div><div class=\"input-control-b-c\"></div><div class=\"input-control-b-r\"></div></div></div><div class=\"input-control-buttons styling-right styling-inner-wrapper\"><a id=\"179ec0c4-6867-c77b-9fae-0b4fa1057339_e974fcae-b969-ff96-e6e6-d0033b4e3754_Image\" class=\"date border-left-only calender-control-button\" href=\"javascript:;\" tabindex=\"0\"><span><span>...</span></span></a></div></div></div></td></tr>";

        #endregion
        
        #region File and Image

        /// <summary>
        /// Image attachment row with a thumbnail cell, progress graphic and watermark text; it has
        /// no placeholders and is inserted unchanged.
        /// </summary>
        readonly string _attachmentImage = "<tr id=\"cdc6b660-d6be-4f1c-ae68-6002e2beabc7\"><td id=\"f53b9646-ce6e-443d-976a-9cfbb7e54a1d\" class=\"editor-cell droptarget\" name=\"Question Grid Cell 7.0\" colspan=\"4\"><div id=\"22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_31313582-8ec6-458d-b859-da499e6f27e5_ImagePanel\" class=\"file-wrapper showinfo\" data-watermark=\"Click here to attach an image\" tabindex=\"0\" title=\"\" style=\"border-color: rgb(153, 153, 153); border-width: 1px; border-style: solid;\"><table class=\"file-table\" cellpadding=\"0\" cellspacing=\"0\" style=\"height:54px;\"><tbody><tr><td id=\"78aa6579-6e72-431c-82d6-f12b5710abfd_c6d1c059-be52-47f3-af5d-cff98400b2f3_22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_6c11f2ce-3fbf-4266-ac50-2088724539d7_ctl10_ctl00_ctl09_22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_31313582-8ec6-458d-b859-da499e6f27e5_ThumbNail\" class=\"file-tn-cell\" style=\"width:54px;display:none;\" align=\"center\"><img id=\"22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_31313582-8ec6-458d-b859-da499e6f27e5_FileThumbnail\" class=\"file-thumbnail\" data-thumbnailsize=\"small\" src=\"/Runtime/WebResource.axd?d=A2BTl6GO4g8VQUZLxkXOSeXgwYQjMKj4sKlqcJJZPNzsA9oeqa-2kiwI048ufbaA2OKVmxW00zrNzn-rd3ktRYnEz18J3eJEk-N5Cn5Pbr9YiV7L_MyGu-BW2cYKOg5Ql0yHqXvpFXHArldHPrbAFwwwKFuIYyg36BCTYCtFAy4eukaL6HgGvRQZLrfMwkpyIZ2M5WTbjWgWXioBzBSsewL69OdmHSqv32ITyGOSZKmYY96PNkryvCNN9sBNjaXs0&amp;t=636434186905363433\" alt=\"Image Type Icon\" style=\"width: 32px; height: 32px; display: none;\" title=\"\"><img id=\"22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_31313582-8ec6-458d-b859-da499e6f27e5_FileThumbnailError\" class=\"file-thumbnail-error\" src=\"/Runtime/WebResource.axd?d=2DOOJt-rpTn6hLjMhwT25YvBPGm-pCYMnX4a5FU-WEjfdVKxVXEqcLeHnLD_E8GeCsN6N4bwrrkC9uE1kwFZfLq_sVQE2DCd6o40Iy3eaXo1phcnvDjORroYG8iNwjX7cTRTBLiVmm-rJtxXU3PmkvWqGQlHdYxlEkNDTtURVINjn8Gq3hJhhLjwy3SK6cSY6tZMiWITr67KvJgd46IC1wONm5GWwqDL-HZixnRu43aQlfw92STyQ9ZKzyVyUYOb0&amp;t=636434186905363433\" alt=\"Image Type Icon\" style=\"width:32px;height:32px;display:none;\"><div class=\"file-progress-wrapper\" style=\"width: 32px; height: 32px; display: none;\"><svg style=\"width:21px;height:21px;\" class=\"file-progress\" viewBox=\"0 0 32 32\" width=\"32px\" height=\"32px\"><circle fill=\"#e6e9e0\" stroke=\"none\" cx=\"16\" cy=\"16\" r=\"16\" fill-opacity=\"1\"></circle><path class=\"piePath\"></path><circle cx=\"16\" cy=\"16\" r=\"16\" class=\"piePath\" display=\"none\"></circle><circle fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" fill-opacity=\"0\" cx=\"16\" cy=\"16\" r=\"15\"></circle><circle r=\"5\" cy=\"16\" cx=\"16\" stroke-width=\"2\" stroke=\"#ffffff\" fill=\"none\"></circle><line stroke=\"#ffffff\" y2=\"1\" x2=\"16\" y1=\"12\" x1=\"16\" stroke-width=\"2\" fill=\"none\"></line><line stroke=\"#ffffff\" y2=\"20\" x2=\"16\" y1=\"31\" x1=\"16\" stroke-width=\"2\" fill=\"none\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"1\" y1=\"16\" x2=\"11\" y2=\"16\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"20\" y1=\"16\" x2=\"32\" y2=\"16\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"5\" y1=\"27\" x2=\"13\" y2=\"19\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"19\" y1=\"13\" x2=\"27\" y2=\"5\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"13\" y1=\"13\" x2=\"5\" y2=\"5\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"19\" y1=\"19\" x2=\"27\" y2=\"27\"></line></svg></div></td><td align=\"left\" class=\"file-info-cell file-ellipsis\" title=\"\"><div class=\"file-watermark file-ellipsis\">Click here to attach an image</div><div class=\"file-info file-ellipsis\" display=\"none\" style=\"display: none;\"></div></td></tr></tbody></table><label for=\"22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_31313582-8ec6-458d-b859-da499e6f27e5_file-inputId\" style=\"height:54px;\" class=\"file-label\" title=\"\">&nbsp;</label><div class=\"file-delete\" style=\"display: none;\"><div class=\"file-delete-img\" title=\"Remove attached image\"></div></div></div></td></tr>";
        /// <summary>
        /// File attachment row, the layout used for every attachment option other than the image
        /// option; it has no placeholders.
        /// </summary>
        readonly string _attachmentFile = "<tr id=\"2f57e124-af63-479b-bd15-db16129f2eb6\"><td id=\"4e106424-d59e-4f9b-b3ac-016634784c93\" class=\"editor-cell droptarget\" name=\"Question Grid Cell 2.0\" colspan=\"4\" style=\"width:25%;\"><div id=\"22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_93e8a2a8-d5fb-4608-897a-30ed3b0b6788_FilePanel\" class=\"file-wrapper showinfo\" data-watermark=\"Click here to attach a file\" tabindex=\"0\" title=\"\" style=\"border-color: rgb(153, 153, 153); border-width: 1px; border-style: solid;\"><table class=\"file-table\" cellpadding=\"0\" cellspacing=\"0\" style=\"height:54px;\"><tbody><tr><td id=\"78aa6579-6e72-431c-82d6-f12b5710abfd_c6d1c059-be52-47f3-af5d-cff98400b2f3_22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_6c11f2ce-3fbf-4266-ac50-2088724539d7_ctl10_ctl00_ctl02_22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_93e8a2a8-d5fb-4608-897a-30ed3b0b6788_ThumbNail\" class=\"file-tn-cell\" style=\"width:54px;display:none;\" align=\"center\"><img id=\"22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_93e8a2a8-d5fb-4608-897a-30ed3b0b6788_FileThumbnail\" class=\"file-thumbnail\" src=\"\" alt=\"File Type Icon\" style=\"width: 32px; height: 32px; display: none;\" title=\"\"><img id=\"22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_93e8a2a8-d5fb-4608-897a-30ed3b0b6788_FileThumbnailError\" class=\"file-thumbnail-error\" src=\"/Runtime/WebResource.axd?d=2DOOJt-rpTn6hLjMhwT25YvBPGm-pCYMnX4a5FU-WEjfdVKxVXEqcLeHnLD_E8GeCsN6N4bwrrkC9uE1kwFZfLq_sVQE2DCd6o40Iy3eaXo1phcnvDjORroYG8iNwjX7cTRTBLiVmm-rJtxXU3PmkvWqGQlHdYxlEkNDTtURVINjn8Gq3hJhhLjwy3SK6cSY6tZMiWITr67KvJgd46IC1wONm5GWwqDL-HZixnRu43aQlfw92STyQ9ZKzyVyUYOb0&amp;t=636434186905363433\" alt=\"File Type Icon\" style=\"width:32px;height:32px;display:none;\"><div class=\"file-progress-wrapper\" style=\"width: 32px; height: 32px; display: none;\"><svg style=\"width:21px;height:21px;\" class=\"file-progress\" viewBox=\"0 0 32 32\" width=\"32px\" height=\"32px\"><circle fill=\"#e6e9e0\" stroke=\"none\" cx=\"16\" cy=\"16\" r=\"16\" fill-opacity=\"1\"></circle><path class=\"piePath\"></path><circle cx=\"16\" cy=\"16\" r=\"16\" class=\"piePath\" display=\"none\"></circle><circle fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" fill-opacity=\"0\" cx=\"16\" cy=\"16\" r=\"15\"></circle><circle r=\"5\" cy=\"16\" cx=\"16\" stroke-width=\"2\" stroke=\"#ffffff\" fill=\"none\"></circle><line stroke=\"#ffffff\" y2=\"1\" x2=\"16\" y1=\"12\" x1=\"16\" stroke-width=\"2\" fill=\"none\"></line><line stroke=\"#ffffff\" y2=\"20\" x2=\"16\" y1=\"31\" x1=\"16\" stroke-width=\"2\" fill=\"none\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"1\" y1=\"16\" x2=\"11\" y2=\"16\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"20\" y1=\"16\" x2=\"32\" y2=\"16\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"5\" y1=\"27\" x2=\"13\" y2=\"19\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"19\" y1=\"13\" x2=\"27\" y2=\"5\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"13\" y1=\"13\" x2=\"5\" y2=\"5\"></line><line fill=\"none\" stroke=\"#ffffff\" stroke-width=\"2\" stroke-dasharray=\"null\" stroke-linejoin=\"null\" stroke-linecap=\"null\" x1=\"19\" y1=\"19\" x2=\"27\" y2=\"27\"></line></svg></div></td><td align=\"left\" class=\"file-info-cell file-ellipsis\" title=\"\"><div class=\"file-watermark file-ellipsis\">Click here to attach a file</div><div class=\"file-info file-ellipsis\" display=\"none\" style=\"display: none;\"></div></td></tr></tbody></table><label for=\"22f3ccbc-27a4-4436-9d87-ef4bfa9d57ef_93e8a2a8-d5fb-4608-897a-30ed3b0b6788_file-inputId\" style=\"height:54px;\" class=\"file-label\" title=\"\">&nbsp;</label><div class=\"file-delete\" style=\"display: none;\"><div class=\"file-delete-img\" title=\"Remove attached file\"></div></div></div></td></tr>";

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Backing field for AppHeaderID.
        /// </summary>
        private Guid _appHeaderID;
        /// <summary>
        /// Input to GeneratePreview: GetSurveyData passes it to the stored procedure as
        /// ApplicationHeaderID, so it must be set before the method runs.
        /// </summary>
        [Property("AppHeaderID", SoType.Guid, "App Header ID", "App Header Item ID.")]
        public Guid AppHeaderID
        {
            get { return _appHeaderID; }
            set { _appHeaderID = value; }
        }

        /// <summary>
        /// Backing field for TotalPages; holds zero until GeneratePreview fills it.
        /// </summary>
        private int _totalPages;
        /// <summary>
        /// Output only: GeneratePreview reads it from the TotalPages column of the first row of the
        /// second result set.
        /// </summary>
        [Property("TotalPages", SoType.Number, "Total Pages", "Total Pages for the Survey.")]
        public int TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }

        /// <summary>
        /// Backing field for CurrentPage.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Input passed to the stored procedure to select the page; GeneratePreview leaves it
        /// unchanged, so it is returned as it was sent.
        /// </summary>
        [Property("CurrentPage", SoType.Number, "Current Page", "Current Page Number.")]
        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; }
        }

        /// <summary>
        /// Backing field for HTMLPreview; stays null until GeneratePreview assigns the built
        /// markup.
        /// </summary>
        private string _htmlPreview;
        /// <summary>
        /// Output: the full table markup produced by GeneratePreview for the requested page.
        /// </summary>
        [Property("HTMLPreview", SoType.Text, "HTML Preview", "HTML Preview.")]
        public string HTMLPreview
        {
            get { return _htmlPreview; }
            set { _htmlPreview = value; }
        }

        #endregion

        /// <summary>
        /// Returns the outer control template for a question from its data type id and option id.
        /// Both ids are upper-cased before the comparisons, so a constant that holds lower-case
        /// letters could never match. Unknown types throw, which aborts the whole preview.
        /// </summary>
        private string GetControlHTML(string TypeID, string TypeOptionID)
        {
            // Upper-casing here lets every option comparison below stay a plain equality test; a
            // null argument throws at this point, but GeneratePreview always passes a string,
            // because ToString on a null column value gives an empty string.
            TypeOptionID = TypeOptionID.ToUpper();

            // An empty type id, such as one from a null DataTypeID column, matches no case and
            // reaches the exception in the default branch.
            switch (TypeID.ToUpper())
            {
                // Both text types share one rule: only the multi-line option id yields the text
                // area, and every other option, including an empty one, yields the single-line
                // text box.
                case Constants.TextShortID: //Text Short
                case Constants.TextLongID: //Text Long
                    if (TypeOptionID == Constants.TextLongMultiLineTextBoxID)
                        return _textArea; //TexBox Long Multi-Line
                    else
                        return _textBox; //TexBox Long

                // Date and time options are checked in order; anything other than the date-time
                // and date ids falls through to the time picker.
                case Constants.DateTimeID:
                    if (TypeOptionID == Constants.DatetimeDateTimeID)
                        return _dateTimePicker; //Date Time Picker
                    else if (TypeOptionID == Constants.DateDateID)
                        return _datePicker; //Date Picker
                    else
                        return _timePicker; //Time Picker

                // Only the lookup's own horizontal and vertical radio ids select radio lists; any
                // other option id gives the drop-down wrapper.
                case Constants.Lookup:
                    if (TypeOptionID == Constants.LookupRadiobuttonListHorizontalID)
                        return _radiobuttonListHorizontal; //Radio Button List Horizontal
                    else if (TypeOptionID == Constants.LookupRadiobuttonListVerticalID)
                        return _radiobuttonListVertical; //Radio Button List Vertical
                    else
                        return _dropdownList;

                // Ratings always get the same star control, whatever their option id.
                case Constants.RatingID:
                    return _starRating;

                // The three types share one test: any of their three horizontal ids selects the
                // horizontal list, whichever of the three types the row has, and any of their
                // vertical ids selects the vertical list. For example, a scaling row with the
                // rank-order horizontal id still gets the horizontal list.
                case Constants.BreakOutsID:
                case Constants.ScalingID:
                case Constants.RankOrderID:
                    if (TypeOptionID == Constants.BreakOutsRadiobuttonListHorizontalID ||
                        TypeOptionID == Constants.RankOrderRadiobuttonListHorizontalID ||
                        TypeOptionID == Constants.ScalingRadiobuttonListHorizontalID)
                    {
                        return _radiobuttonListHorizontal; //Radio Button List Horizontal
                    }
                    else if (TypeOptionID == Constants.BreakOutsRadiobuttonListVerticalID ||
                        TypeOptionID == Constants.RankOrderRadiobuttonListVerticalID ||
                        TypeOptionID == Constants.ScalingRadiobuttonListVerticalID)
                    {
                        return _radiobuttonListVertical; //Radio Button List Vertical
                    }
                    else
                        return _dropdownList;

                // Only the horizontal check box option selects the horizontal wrapper; every other
                // option, including empty, gets the vertical one.
                case Constants.MatrixCheckBoxID:
                    if (TypeOptionID == Constants.MatrixCheckBoxCheckBoxListHorizontalID)
                        return _checkBoxListHorizontal;
                    else
                        return _checkBoxListVertical;

                // Only the image option selects the image attachment; any other option gets the
                // file attachment.
                case Constants.AttachmentID:
                    if (TypeOptionID == Constants.AttachmentImageID)
                        return _attachmentImage;
                    else
                        return _attachmentFile;

                // A type id outside every case raises a plain Exception with no inner detail, so
                // GeneratePreview produces no partial output for that page.
                default:
                    throw new Exception("Invalid Data Type for Survey");
            }
        }

        /// <summary>
        /// Returns the template repeated once per lookup value, with the same upper-casing and
        /// choice of layout as GetControlHTML, so a horizontal radio wrapper receives horizontal
        /// items and a vertical wrapper receives vertical ones. Types that have no item list get an
        /// empty string, not an exception.
        /// </summary>
        private string GetControlOptionHTML(string TypeID, string TypeOptionID)
        {
            TypeOptionID = TypeOptionID.ToUpper();

            switch (TypeID.ToUpper())
            {
                case Constants.BreakOutsID:
                case Constants.ScalingID:
                case Constants.RankOrderID:
                // Lookup joins the other three list types here, so all four share one item rule;
                // the Lookup option ids are included in both radio tests.
                case Constants.Lookup:

                    if (TypeOptionID == Constants.BreakOutsRadiobuttonListHorizontalID ||
                        TypeOptionID == Constants.RankOrderRadiobuttonListHorizontalID ||
                        TypeOptionID == Constants.ScalingRadiobuttonListHorizontalID ||
                        TypeOptionID == Constants.LookupRadiobuttonListHorizontalID)
                        return _radiobuttonHorizontal; //Radio Button Horizontal
                    else if (TypeOptionID == Constants.BreakOutsRadiobuttonListVerticalID ||
                        TypeOptionID == Constants.RankOrderRadiobuttonListVerticalID ||
                        TypeOptionID == Constants.ScalingRadiobuttonListVerticalID ||
                        TypeOptionID == Constants.LookupRadiobuttonListVerticalID)
                        return _radiobuttonVertical; //Radio Button Vertical
                    else
                        return _dropdownListItem;

                // Check box items follow the same horizontal-or-vertical choice as
                // _checkBoxListHorizontal and _checkBoxListVertical in GetControlHTML.
                case Constants.MatrixCheckBoxID:
                    if (TypeOptionID == Constants.MatrixCheckBoxCheckBoxListHorizontalID)
                        return _checkBoxHorizontal;
                    else
                        return _checkBoxVertical;

                // Text, date, rating and attachment types land here; the empty string means their
                // lookup values and any Other entry add nothing to the output.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Runs the survey preview stored procedure and returns all of its result sets.
        /// GeneratePreview reads question rows from table 0 and the page count from table 1, so the
        /// procedure must return both.
        /// </summary>
        private DataSet GetSurveyData()
        {
            DacSettings ds = new DacSettings();
            // The connection string comes from CreateXMLFromDatabase.BuildConnectionString, and
            // the timeout comes from Constants.CommandTimeout.
            ds.ConnectionString = CreateXMLFromDatabase.BuildConnectionString();
            ds.CommandTimeout = Constants.CommandTimeout;
            ds.UseThreadUserForConnection = true;

            // The Dac is disposed when the using block ends; the returned DataSet is already
            // filled, so it stays usable after the connection goes away.
            using (Dac dac = ds.Create())
            {
                // The parameter values are read from the properties at call time, so AppHeaderID
                // and CurrentPage must be set before GeneratePreview calls this method.
                var ApplicationHeaderID = new SqlParameter("ApplicationHeaderID", AppHeaderID);
                var CP = new SqlParameter("CurrentPage", CurrentPage);

                return dac.ExecuteDataSet(CommandType.StoredProcedure, Constants.SurveyPreviewSP, ApplicationHeaderID, CP);
            }
        }

        #region Methods: 1

        /// <summary>
        /// Declares GeneratePreview as a Read method: the first two arrays name AppHeaderID and
        /// CurrentPage, and the last lists HTMLPreview, TotalPages and CurrentPage as the values
        /// returned to the caller.
        /// </summary>
        [Method("GeneratePreview", MethodType.Read, "Generate Preview", "Generate a preview of the Survey.", new string[] { "AppHeaderID", "CurrentPage" }, new string[] { "AppHeaderID", "CurrentPage" }, new string[] { "HTMLPreview", "TotalPages", "CurrentPage" })]
        public SurveyPreview GeneratePreview()
        {
            // All rows are appended to this builder in order: the table opening, then for each
            // question a label, an optional description, a control and a spacer, and then the
            // closing tags.
            StringBuilder sb = new StringBuilder();

            // One GUID shared by the table id and every label span id
            // ([{TableGUID}]_[{SpanGUID}]), so all spans in the preview carry the same prefix.
            string TableGUID = Guid.NewGuid().ToString();
            // Opens a fixed-layout table with four 25% columns, each with a new GUID id; every
            // question row spans all four columns through colspan 4.
            sb.Append("<table id=\"" + TableGUID + "_" + Guid.NewGuid().ToString() + "_Table\" style=\"table-layout:fixed;display:inline-table;width:;\"><colgroup class=\"editor-body-colgroup\"><col style=\"width:25%\" id=\"" + Guid.NewGuid().ToString() + "\"><col style=\"width:25%\" id=\"" + Guid.NewGuid().ToString() + "\"><col style=\"width:25%\" id=\"" + Guid.NewGuid().ToString() + "\"><col style=\"width:25%\" id=\"" + Guid.NewGuid().ToString() + "\"></colgroup><tbody>");

            // Reading the data after the opening tag has been built makes no difference to the
            // output, but any database or parse error below discards the builder and leaves
            // HTMLPreview and TotalPages unchanged.
            DataSet dsSurvey = GetSurveyData();

            int ItemCount;
            string strRequired, strControl, strControlOption, strControlOptions, strDescription;

            foreach (DataRow dr in dsSurvey.Tables[0].Rows)
            {
                // Item numbering restarts at zero for every question, so ids built from
                // [{ItemCount}] run 0, 1, 2 within each control.
                ItemCount = 0;
                strControlOptions = String.Empty;

                // The IsRequired column is parsed from its text form; a bit value gives "True" or
                // "False", while a null gives an empty string and Boolean.Parse throws a
                // FormatException.
                if (Boolean.Parse(dr["IsRequired"].ToString()))
                    strRequired = _requiredQuestion;
                else
                    strRequired = _optionalQuestion; //Optional Question

                // The name is HTML-encoded once and reused for the label text, its title, its name
                // attribute and the description's name, so markup characters in a question name
                // are shown as text.
                string strName = WebUtility.HtmlEncode(dr["Name"].ToString());

                strRequired = strRequired.Replace("[{Question}]", strName);
                strRequired = strRequired.Replace("[{TableGUID}]", TableGUID);
                // Each row, cell and span gets its own new GUID, so no two rendered elements share
                // one of these ids.
                strRequired = strRequired.Replace("[{RowGUID}]", Guid.NewGuid().ToString());
                strRequired = strRequired.Replace("[{tdGUID}]", Guid.NewGuid().ToString());
                strRequired = strRequired.Replace("[{SpanGUID}]", Guid.NewGuid().ToString());
                strRequired = strRequired.Replace("[{Name}]", strName);

                sb.Append(strRequired);

                // A null Description turns into an empty string through ToString, so questions
                // without a description get no description row.
                if (dr["Description"].ToString().Length > 0)
                {
                    strDescription = _questionDescription;
                    strDescription = strDescription.Replace("[{RowGUID}]", Guid.NewGuid().ToString());
                    strDescription = strDescription.Replace("[{tdGUID}]", Guid.NewGuid().ToString());
                    strDescription = strDescription.Replace("[{TableGUID}]", TableGUID);
                    strDescription = strDescription.Replace("[{SpanGUID}]", Guid.NewGuid().ToString());
                    strDescription = strDescription.Replace("[{Name}]", strName);
                    strDescription = strDescription.Replace("[{Description}]", WebUtility.HtmlEncode(dr["Description"].ToString()));
                    
                    sb.Append(strDescription);
                }

                // The control template is chosen before the options are built; an unknown
                // DataTypeID throws here and ends the whole preview.
                strControl = GetControlHTML(dr["DataTypeID"].ToString(), dr["DataTypeOptionID"].ToString());

                // The split uses each character of Environment.NewLine as a separator, and
                // RemoveEmptyEntries drops the empty piece between a carriage return and a line
                // feed. For example "Red\r\nBlue\r\n" yields "Red" and "Blue", and a null
                // LookupValues column yields no items.
                foreach (string lk in dr["LookupValues"].ToString().Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    // A fresh copy of the item template is taken for every value, because the
                    // replacements below must start from unfilled placeholders each time.
                    strControlOption = GetControlOptionHTML(dr["DataTypeID"].ToString(), dr["DataTypeOptionID"].ToString());
                    strControlOption = strControlOption.Replace("[{GUID}]", (Guid.NewGuid().ToString()));
                    // [{Option}] is filled last, after [{GUID}] and [{ItemCount}], so option text
                    // that happens to contain those placeholder strings is not rewritten.
                    strControlOption = strControlOption.Replace("[{ItemCount}]", ItemCount.ToString());

                    strControlOptions += strControlOption.Replace("[{Option}]", WebUtility.HtmlEncode(lk));

                    // With three lookup values the items are numbered 0, 1 and 2, and the count is
                    // left at 3 for a possible Other entry.
                    ItemCount++;
                }

                // IncludeOther is parsed like IsRequired, so a null value throws. When it is true,
                // one extra item labelled Other is added after the lookup values and takes the
                // next index, 3 in the example above.
                if (Boolean.Parse(dr["IncludeOther"].ToString()))
                {
                    strControlOption = GetControlOptionHTML(dr["DataTypeID"].ToString(), dr["DataTypeOptionID"].ToString());
                    strControlOption = strControlOption.Replace("[{GUID}]", (Guid.NewGuid().ToString()));
                    strControlOption = strControlOption.Replace("[{ItemCount}]", ItemCount.ToString());
                    // The fixed text Other is inserted without encoding, since it contains no
                    // markup characters.
                    strControlOptions += strControlOption.Replace("[{Option}]", "Other");
                }

                // For templates without an [{Options}] placeholder, such as text boxes, dates,
                // ratings and attachments, this Replace leaves the template unchanged and the
                // built options are discarded.
                sb.Append(strControl.Replace("[{Options}]", strControlOptions));

                // The spacer goes only between questions: with three rows, IndexOf gives 0, 1 and
                // 2, so spacers follow rows 0 and 1 but not the last row.
                if (dsSurvey.Tables[0].Rows.IndexOf(dr) + 1 < dsSurvey.Tables[0].Rows.Count)
                    sb.Append(_questionSpacer);
            }

            sb.Append("</tbody></table>");


            // The preview is stored only after every row has been built, so a failure earlier
            // leaves the previous HTMLPreview value in place.
            HTMLPreview = sb.ToString();

            // Table 1 must hold at least one row with a TotalPages column; a missing row, a null
            // value or non-numeric text throws here, after HTMLPreview has already been set.
            TotalPages = Int32.Parse(dsSurvey.Tables[1].Rows[0]["TotalPages"].ToString());

            // The same instance is returned, so the SmartObject framework reads the results from
            // its properties, including the unchanged CurrentPage.
            return this;
        }

        #endregion
    }
}
