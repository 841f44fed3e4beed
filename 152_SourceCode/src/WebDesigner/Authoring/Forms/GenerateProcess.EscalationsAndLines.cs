/*
 * Turns the escalation and line elements of a process XML description into workflow design
 * objects. The two escalation methods read an activity node's single Escalation element or its
 * MultiEscal children. For each one they build a rule that fires on a date or after a delay,
 * attach an email, redirect or expire action, and add the result to the activity's Escalations.
 * CreateLines matches each Process/Lines/Line element to a Line that must already exist in the
 * process, then sets its labels, finish activity and web view layout through CreateLineEnd.
 * Finally it spreads the connection points of every activity's lines with AutoPositionLines, using
 * the ProcessView that EnsureProcessView finds or creates.
 */
#region Using directives

using System;
using System.Collections;
using System.Drawing;
using System.Security.Principal;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Design.Escalations.Rule;

#endregion

namespace SourceCode.WebDesigner.Authoring.Forms
{

    public partial class GenerateProcess
    {
        #region Methods
        /// <summary>
        /// Builds one escalation for each child of the activity's MultiEscal element. Unlike
        /// CreateActivityEscalations, every date and duration goes through _dynamicEvents.GetValue
        /// on the element's InnerXml instead of int.Parse, and the action can be email, redirect or
        /// expire.
        /// </summary>
        private void CreateActivityMultiEscalations(XmlNode activity, Activity newActivity, Process newProcess)
        {
            // Without a MultiEscal element the loop is skipped and the activity gets no
            // escalations from this method.
            XmlNode MultiEscalations = activity.SelectSingleNode("MultiEscal");
            DefaultEscalation escalation = null;

            if (MultiEscalations != null)
            {
                // Enumerating an XmlNode visits its child nodes; each one is read for type,
                // escType and a Name child, so each child is expected to carry those.
                foreach (XmlNode node in MultiEscalations)
                {
                    //Create an escalation definition
                    if (node.Attributes["type"].Value.ToLower() == "on")
                    {
                        // Only a type of "on", in any case, gives a date rule; every other type
                        // value takes the after-delay branch further down.
                        escalation = new DefaultEscalation();

                        //On The Date
                        EscalateOnRule onEscalation = new EscalateOnRule();
                        XmlNode onTime = node.SelectSingleNode("On");
                        if (onTime != null)
                        {
                            // Without an On element the date is left unset, but the escalation is
                            // still built and added.
                            onEscalation.EscalateDateTime = _dynamicEvents.GetValue(onTime.SelectSingleNode("Date").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                        }

                        // In this branch the After element is looked up inside the On element,
                        // whereas the after-delay branch reads it directly from the escalation
                        // node.
                        if (node.Attributes["andafter"] != null && node.Attributes["andafter"].Value.ToLower() == "true")
                        {
                            onEscalation.EscalateThenAfter = true;
                            XmlNode after = onTime.SelectSingleNode("After");
                            // Exactly one unit receives the Time value and the other three are set
                            // to zero. For example, Unit "Hours" with Time 4 gives 0 days, 4
                            // hours, 0 minutes, 0 seconds. A unit outside the four cases leaves
                            // all four durations unassigned.
                            switch (after.SelectSingleNode("Unit").InnerText.ToLower())
                            {
                                case "seconds":
                                    onEscalation.EscalateDays = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateHours = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateSeconds = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    break;
                                case "minutes":
                                    onEscalation.EscalateDays = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateHours = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateMinutes = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    onEscalation.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                                case "hours":
                                    onEscalation.EscalateDays = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateHours = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    onEscalation.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                                case "days":
                                    onEscalation.EscalateDays = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    onEscalation.EscalateHours = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    onEscalation.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                            }
                        }

                        // A missing repeat attribute or a value of "0" means no repeat; any other
                        // value goes through int.Parse, so non-numeric text throws a
                        // FormatException.
                        if (node.Attributes["repeat"] != null && node.Attributes["repeat"].Value != "0")
                        {
                            onEscalation.EscalateRepeated = true;
                            onEscalation.EscalateRepeatedTimes = new K2Field(new ValueTypePart(int.Parse(node.Attributes["repeat"].Value)));
                        }
                        escalation.Rule = onEscalation;
                        // The display name of the activity and the escalation's Name text are
                        // joined with a space, e.g. "Approve" and "Reminder" give "Approve
                        // Reminder".
                        escalation.Name = activity.Attributes["displayname"].Value + " " + node.SelectSingleNode("Name").InnerText;

                        //Action
                        switch (node.Attributes["escType"].Value.ToLower())
                        {
                            // escType picks the action, case-insensitively. A value outside email,
                            // redirect and expire leaves Action unassigned, yet the escalation is
                            // still added below.
                            case "email":
                                EmailEscalationAction emailAction = new EmailEscalationAction();
                                // The escalation node itself is passed, so the mail settings come
                                // from this child element; the action is filled through the ref
                                // parameter.
                                CreateMailEscalation(newProcess, newActivity, node, ref emailAction);
                                escalation.Action = emailAction;
                                break;
                            case "redirect":
                                RedirectEscalationAction redirectAction = new RedirectEscalationAction();
                                // As with mail, the redirect settings are read from this
                                // escalation child and written into the action passed by ref.
                                CreateRedirectEscalation(newProcess, newActivity, node, ref redirectAction);
                                escalation.Action = redirectAction;
                                break;
                            case "expire":
                                // Expiring the activity needs no settings from the XML.
                                escalation.Action = new ExpireActivityEscalationAction();
                                break;
                        }
                        // Exactly one escalation is added per child processed in this branch.
                        newActivity.Escalations.Add(escalation);
                    }
                    else
                    {
                        // Any type other than "on" lands here and becomes a delay rule measured
                        // from the activity's start.
                        escalation = new DefaultEscalation();
                        EscalateAfterRule afterEscalation = new EscalateAfterRule();
                        // After is read directly from the escalation node; if it is missing, all
                        // four durations stay unassigned.
                        XmlNode after = node.SelectSingleNode("After");
                        if (after != null)
                        {
                            // Same unit mapping as the date branch: the named unit gets the Time
                            // value, the rest get zero.
                            switch (after.SelectSingleNode("Unit").InnerText.ToLower())
                            {
                                case "seconds":
                                    afterEscalation.EscalateDays = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateHours = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateSeconds = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    break;
                                case "minutes":
                                    afterEscalation.EscalateDays = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateHours = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateMinutes = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    afterEscalation.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                                case "hours":
                                    afterEscalation.EscalateDays = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateHours = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    afterEscalation.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                                case "days":
                                    afterEscalation.EscalateDays = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    afterEscalation.EscalateHours = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    afterEscalation.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                            }
                        }
                        // Repeat handling matches the date branch: absent or "0" disables it,
                        // other values are parsed as integers.
                        if (node.Attributes["repeat"] != null && node.Attributes["repeat"].Value != "0")
                        {
                            afterEscalation.EscalateRepeated = true;
                            afterEscalation.EscalateRepeatedTimes = new K2Field(new ValueTypePart(int.Parse(node.Attributes["repeat"].Value)));
                        }

                        escalation.Rule = afterEscalation;

                        // Named exactly as in the date branch, from the display name plus the Name
                        // text.
                        escalation.Name = activity.Attributes["displayname"].Value + " " + node.SelectSingleNode("Name").InnerText;
                        // Same action choice as the date branch; an unknown escType still adds an
                        // escalation without an action.
                        switch (node.Attributes["escType"].Value.ToLower())
                        {
                            case "email":
                                EmailEscalationAction emailAction = new EmailEscalationAction();
                                CreateMailEscalation(newProcess, newActivity, node, ref emailAction);
                                escalation.Action = emailAction;
                                break;
                            case "redirect":
                                RedirectEscalationAction redirectAction = new RedirectEscalationAction();
                                CreateRedirectEscalation(newProcess, newActivity, node, ref redirectAction);
                                escalation.Action = redirectAction;
                                break;
                            case "expire":
                                escalation.Action = new ExpireActivityEscalationAction();
                                break;
                        }
                        // Exactly one escalation is added per child processed in this branch.
                        newActivity.Escalations.Add(escalation);
                    }
                }
            }
            escalation = null;
            MultiEscalations = null;
        }
        /// <summary>
        /// Handles the single Escalation element of an activity. Durations are plain integers
        /// parsed from Days, Hours, Minutes and Seconds children, and the action is always an email
        /// escalation.
        /// </summary>
        private void CreateActivityEscalations(XmlNode activity, Activity newActivity, Process newProcess)
        {
            XmlNode Escalations = activity.SelectSingleNode("Escalation");
            DefaultEscalation escalation = null;
            EmailEscalationAction emailAction = null;

            // Without an Escalation element nothing is added; both conditions test the same
            // lookup.
            if (Escalations != null && activity.SelectSingleNode("Escalation") != null)
            {
                //Create an escalation definition
                if (Escalations.Attributes["type"].Value.ToLower() == "on")
                {
                    // A type of "on", in any case, builds a date rule; anything else builds an
                    // after-delay rule in the else branch.
                    escalation = new DefaultEscalation();
                    emailAction = new EmailEscalationAction();

                    //On The Date
                    EscalateOnRule onEscalation = new EscalateOnRule();
                    XmlNode onTime = Escalations.SelectSingleNode("On");
                    if (onTime != null)
                    {
                        DateTime date;
                        // The date string is assembled as Date, a space, then
                        // Hours:Minutes:Seconds. For example, Hours "9", Minutes "5", Seconds "0"
                        // append " 9:5:0". DateTime.Parse uses the current culture and throws a
                        // FormatException if the result cannot be read.
                        date = DateTime.Parse(onTime.SelectSingleNode("Date").InnerText + " " + onTime.SelectSingleNode("Hours").InnerText + ":" + onTime.SelectSingleNode("Minutes").InnerText + ":" + onTime.SelectSingleNode("Seconds").InnerText);
                        onEscalation.EscalateDateTime = new K2Field(new ValueTypePart(date));
                    }

                    // ThenAfter is true only when andafter is present and equals "true" in any
                    // case; a missing attribute or any other value gives false.
                    if (Escalations.Attributes["andafter"] != null)
                    {
                        if (Escalations.Attributes["andafter"].Value.ToLower() == "true")
                        {
                            onEscalation.EscalateThenAfter = true;
                            // Here the After element is taken from the Escalation element itself,
                            // not from inside On as in the multi-escalation version.
                            XmlNode after = Escalations.SelectSingleNode("After");
                            if (after != null)
                            {
                                // All four children must exist and hold integers, or
                                // SelectSingleNode returns null or int.Parse throws.
                                onEscalation.EscalateDays = new K2Field(new ValueTypePart(int.Parse(after.SelectSingleNode("Days").InnerText)));
                                onEscalation.EscalateHours = new K2Field(new ValueTypePart(int.Parse(after.SelectSingleNode("Hours").InnerText)));
                                onEscalation.EscalateMinutes = new K2Field(new ValueTypePart(int.Parse(after.SelectSingleNode("Minutes").InnerText)));
                                onEscalation.EscalateSeconds = new K2Field(new ValueTypePart(int.Parse(after.SelectSingleNode("Seconds").InnerText)));
                            }
                        }
                        else
                        {
                            onEscalation.EscalateThenAfter = false;
                        }
                    }
                    else
                    {
                        onEscalation.EscalateThenAfter = false;
                    }
                    //Repeat
                    if (Escalations.Attributes["repeat"] != null && Escalations.Attributes["repeat"].Value != "0")
                    {
                        // A missing repeat attribute or "0" leaves repetition off; any other value
                        // is parsed as the repeat count.
                        onEscalation.EscalateRepeated = true;
                        onEscalation.EscalateRepeatedTimes = new K2Field(new ValueTypePart(int.Parse(Escalations.Attributes["repeat"].Value)));
                    }
                    escalation.Rule = onEscalation;
                    // Every single escalation is named after the activity, e.g. "Approve" becomes
                    // "Approve Escalation".
                    escalation.Name = activity.Attributes["displayname"].Value + " Escalation";

                    //Action
                    CreateMailEscalation(newProcess, newActivity, activity, ref emailAction);
                    // The mail settings were read from the activity node, not the Escalation
                    // element, and written into emailAction through ref before it is attached
                    // here.
                    escalation.Action = emailAction;
                    newActivity.Escalations.Add(escalation);
                }
                else
                {
                    // Any type other than "on" becomes a delay rule.
                    escalation = new DefaultEscalation();
                    emailAction = new EmailEscalationAction();
                    //After
                    EscalateAfterRule afterEscalation = new EscalateAfterRule();
                    XmlNode after = Escalations.SelectSingleNode("After");
                    if (after != null)
                    {
                        // With no After element the four durations stay unassigned, but the rule
                        // and escalation are still created.
                        afterEscalation.EscalateDays = new K2Field(new ValueTypePart(int.Parse(after.SelectSingleNode("Days").InnerText)));
                        afterEscalation.EscalateHours = new K2Field(new ValueTypePart(int.Parse(after.SelectSingleNode("Hours").InnerText)));
                        afterEscalation.EscalateMinutes = new K2Field(new ValueTypePart(int.Parse(after.SelectSingleNode("Minutes").InnerText)));
                        afterEscalation.EscalateSeconds = new K2Field(new ValueTypePart(int.Parse(after.SelectSingleNode("Seconds").InnerText)));
                    }
                    //Repeat
                    if (Escalations.Attributes["repeat"] != null && Escalations.Attributes["repeat"].Value != "0")
                    {
                        // Same repeat rule as the date branch.
                        afterEscalation.EscalateRepeated = true;
                        afterEscalation.EscalateRepeatedTimes = new K2Field(new ValueTypePart(int.Parse(Escalations.Attributes["repeat"].Value)));
                    }
                    escalation.Rule = afterEscalation;
                    escalation.Name = activity.Attributes["displayname"].Value + " Escalation";
                    //Action
                    CreateMailEscalation(newProcess, newActivity, activity, ref emailAction);
                    // As in the date branch, the action was filled from the activity node by
                    // CreateMailEscalation just above.
                    escalation.Action = emailAction;
                    newActivity.Escalations.Add(escalation);
                }
            }
            escalation = null;
            emailAction = null;
            Escalations = null;
        }
        /// <summary>
        /// Requires newProcess.Lines to already hold lines whose MetaData equals a Line element's
        /// name attribute; XML lines with no such match are skipped. Matched lines get their
        /// process-view label and label position, then their finish activity and web layout through
        /// CreateLineEnd. Finally every activity's lines are spread along its edges.
        /// </summary>
        private void CreateLines(XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            //Impersonate to fix Runtime Exception on Build Task
            using (WindowsImpersonationContext windowsIdentity = WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                //Lines
                string xPath = "Process/Lines/Line";
                // The path is relative to the document node, so it matches Line elements under a
                // Process root element.
                XmlNodeList lineNodes = xmlProcess.SelectNodes(xPath);
                // The inner loop clears newLine on each pass and only a match sets it before
                // breaking, so after the loop it is non-null only when a matching line was found.
                Line newLine = null;
                for (int i = 0; i < lineNodes.Count; i++)
                {
                    foreach (Line createdLine in newProcess.Lines)
                    {
                        newLine = null;
                        // A line matches when its MetaData string equals the XML line's name
                        // attribute.
                        if (createdLine.MetaData == lineNodes[i].Attributes["name"].Value)
                        {
                            // EnsureProcessView creates the ProcessView on first use, so the
                            // layout data is always attached to a view owned by the process.
                            ProcessViewLineLayoutData processViewData = EnsureProcessView(newProcess).LineLayoutData(createdLine);
                            string outcomeName = "";
                            // The line name doubles as the id of an outcome under any activity,
                            // and that outcome's name becomes the label. With no matching outcome
                            // the label stays empty.
                            XmlNode outcomeNode = xmlProcess.SelectSingleNode("/Process/Activities/Activity/Outcomes/Outcome[@id='" + lineNodes[i].Attributes["name"].Value + "']");
                            if (outcomeNode != null)
                            {
                                outcomeName = outcomeNode.Attributes["name"].Value;
                            }
                            outcomeNode = null;
                            processViewData.Label = outcomeName;
                            XmlNode EndActivity = null;
                            // The end activity is first looked up by name, quoted through
                            // XPathLiteral. If that finds nothing, it is looked up by guid.
                            EndActivity = xmlProcess.SelectSingleNode("/Process/Activities/Activity[@name=" + XPathLiteral(lineNodes[i].Attributes["endactivity"].Value) + "]");
                            if (EndActivity == null)
                            {
                                EndActivity = xmlProcess.SelectSingleNode("/Process/Activities/Activity[@guid='" + lineNodes[i].Attributes["endactivity"].Value + "']");
                            }
                            // The label X is shifted by the end activity's level times
                            // _layoutOffset, minus 50. For example, LabelX 200, level 2 and an
                            // offset of 100 give 200 + 200 - 50 = 350. The label Y is taken
                            // unchanged.
                            processViewData.LabelLocation = new Point(int.Parse(lineNodes[i].SelectSingleNode("LabelX").InnerText) + (int.Parse(EndActivity.Attributes["level"].Value) * _layoutOffset) - 50, int.Parse(lineNodes[i].SelectSingleNode("LabelY").InnerText));
                            newLine = createdLine;
                            // Only the first created line with a matching MetaData is used.
                            break;
                        }
                    }
                    if (newLine != null)
                    {
                        // CreateLineEnd runs only for matched lines, after their label data is
                        // set.
                        CreateLineEnd(lineNodes[i], newLine, xmlProcess, newProcess);
                    }
                }
                //AutoPosition Lines
                string xPath2 = "Process/Activities/Activity";
                // This runs after the loop above, so every matched line's finish activity has been
                // assigned before the lines are positioned.
                XmlNodeList activityNodes = xmlProcess.SelectNodes(xPath2);
                for (int i = 0; i < activityNodes.Count; i++)
                {
                    // Each activity node is resolved to the design activity by its name attribute.
                    AutoPositionLines(FindActivityUsingSystemName(activityNodes[i].Attributes["name"].Value, newProcess));
                }

            }
        }
        /// <summary>
        /// Spreads an activity's outgoing lines down its right edge and its incoming lines down its
        /// left edge. Each edge's height is split into equal integer steps and each line is centred
        /// in its step.
        /// </summary>
        private void AutoPositionLines(Activity activity)
        {
            // Using EnsureProcessView means layout data always lands in the same ProcessView that
            // CreateLines labelled.
            ProcessView processView = EnsureProcessView(activity.Process);

            //Start Lines
            ActivityLineCollection startLines = activity.StartLines;
            // With no start lines, the division by Count below is never reached.
            if (startLines.Count != 0)
            {
                ProcessViewActivityLayoutData activityLayoutData = processView.ActivityLayoutData(activity);
                // Integer division: a height of 90 with 3 lines gives a step of 30, and the lines
                // get Y offsets of 15, 45 and 75.
                int yOffsetValue = activityLayoutData.UserSize.Height / startLines.Count;
                int yOffset = yOffsetValue / 2;
                for (int i = 0; i < startLines.Count; i++)
                {
                    var line = startLines[i];
                    // X is the activity's right edge (Location.X plus width), while Y is the
                    // computed offset alone, without Location.Y.
                    processView.LineLayoutData(line).StartOffsetMaximized = new Point(activityLayoutData.Location.X + activityLayoutData.UserSize.Width, yOffset);
                    processView.LineLayoutData(line).StartDirectionMaximized = ProcessViewLineDirections.Right;
                    yOffset += yOffsetValue;
                }
            }

            //End Lines
            ActivityLineCollection endLines = activity.FinishLines;
            if (endLines.Count != 0)
            {
                ProcessViewActivityLayoutData activityLayoutData = processView.ActivityLayoutData(activity);
                // Same even spacing as for start lines, e.g. a height of 100 with 4 lines gives
                // offsets 12, 37, 62 and 87.
                int yOffsetValue = activityLayoutData.UserSize.Height / endLines.Count;
                int yOffset = yOffsetValue / 2;
                for (int i = 0; i < endLines.Count; i++)
                {
                    var line = endLines[i];
                    // Incoming lines attach at the activity's left edge (Location.X) and point
                    // left.
                    processView.LineLayoutData(line).EndOffsetMaximized = new Point(activityLayoutData.Location.X, yOffset);
                    processView.LineLayoutData(line).EndDirectionMaximized = ProcessViewLineDirections.Left;
                    yOffset += yOffsetValue;
                }

            }
        }
        #region createViews
        /// <summary>
        /// Returns the first ProcessView in the process's Views, creating and adding one when none
        /// exists. Repeated calls therefore return the same instance.
        /// </summary>
        private static ProcessView EnsureProcessView(Process process)
        {
            ProcessView processView = FindOfType<ProcessView>(process.Views);
            if (processView == null)
            {
                processView = new ProcessView();
                process.Views.Add(processView);
            }

            return processView;
        }

        /// <summary>
        /// Returns the first item in the collection that is a T, or default(T) when there is none.
        /// That default is null for reference types and is also returned for an empty collection.
        /// </summary>
        public static T FindOfType<T>(ICollection collection)
        {
            foreach (object item in collection)
            {
                // The is test also accepts types derived from T and never matches null items.
                if (item is T)
                {
                    return (T)item;
                }
            }
            return default(T);
        }

        #endregion
        /// <summary>
        /// Sets the line's finish activity from the XML endactivity value, then fills its web view
        /// layout and marks its wizard completed. FinishActivity must be set before the layout
        /// calls, because they are passed newLine.FinishActivity.
        /// </summary>
        private void CreateLineEnd(XmlNode line, Line newLine, XmlDocument xmlProcess, Process newProcess)
        {
            // getActivityAttribute turns the endactivity value into the activity's name attribute,
            // which FindActivityUsingSystemName then resolves.
            string endActivity = getActivityAttribute(line.Attributes["endactivity"].Value, "name");
            newLine.FinishActivity = FindActivityUsingSystemName(endActivity, newProcess);

            ProcessView processView = null;
            // Views are looked up here by key, whereas EnsureProcessView searches by type. If no
            // WebView key exists, webView stays null and the web layout step does nothing.
            processView = (ProcessView)newProcess.Views["ProcessView"];
            WebView webView = null;
            webView = (WebView)newProcess.Views["WebView"];

            CreateLineProcessLayout(line, newLine, processView, newLine.StartActivity, newLine.FinishActivity, xmlProcess);
            // Web layout uses both endpoints, which are the line's existing start activity and the
            // finish activity just assigned.
            CreateLineWebViewLayout(line, newLine, webView, newLine.StartActivity, newLine.FinishActivity, xmlProcess);

            //Set the wizard to be completed
            newLine.WizardDefinition.Status = WizardStatus.Completed;
        }

        private void CreateLineProcessLayout(XmlNode line, Line newLine, ProcessView newView, Activity startActivity, Activity endActivity, XmlDocument xmlProcess)
        {
        }
        /// <summary>
        /// Copies the stored web coordinates, data, outcome label and label geometry of a Line
        /// element into the web view's layout for the line. It does nothing when the process has no
        /// web view.
        /// </summary>
        private void CreateLineWebViewLayout(XmlNode line, Line newLine, WebView newView, Activity startActivity, Activity endActivity, XmlDocument xmlProcess)
        {
            if (newView != null)
            {
                WebViewLineLayoutData newLayout = newView.LineLayoutData(newLine);
                int startX = 0;
                int startY = 0;
                int endX = 0;
                int endY = 0;
                // Each of StartX, StartY, EndX and EndY must be present and an integer, or the
                // lookup or int.Parse fails.
                startX = int.Parse(line.SelectSingleNode("StartX").InnerText);
                startY = int.Parse(line.SelectSingleNode("StartY").InnerText);
                endX = int.Parse(line.SelectSingleNode("EndX").InnerText);
                endY = int.Parse(line.SelectSingleNode("EndY").InnerText);
                newLayout.StartX = startX;
                newLayout.StartY = startY;
                newLayout.EndX = endX;
                newLayout.EndY = endY;
                // Format "B" writes the guid in braces, e.g.
                // {00000000-0000-0000-0000-000000000000}.
                newLayout.Name = newLine.Guid.ToString("B");
                newLayout.Data = line.SelectSingleNode("Data").InnerText;
                string outcomeName = "";
                // The label follows the same rule as in CreateLines: the name of the outcome whose
                // id equals the line name, or an empty string.
                if (xmlProcess.SelectSingleNode("/Process/Activities/Activity/Outcomes/Outcome[@id='" + line.Attributes["name"].Value + "']") != null)
                {
                    // The XPath selects the name attribute node directly, so Value is the outcome
                    // name.
                    outcomeName = xmlProcess.SelectSingleNode("/Process/Activities/Activity/Outcomes/Outcome[@id='" + line.Attributes["name"].Value + "']/@name").Value;
                }
                newLayout.Label = outcomeName;
                // LabelMoved must read true or false, or bool.Parse throws.
                newLayout.LabelMoved = bool.Parse(line.SelectSingleNode("LabelMoved").InnerText.ToLower());
                // Unlike the process-view label in CreateLines, the web label position has no
                // level offset applied.
                newLayout.LabelLocation = new Point(int.Parse(line.SelectSingleNode("LabelX").InnerText), int.Parse(line.SelectSingleNode("LabelY").InnerText));
                // LabelWidth must also be an integer.
                newLayout.LabelWidth = int.Parse(line.SelectSingleNode("LabelWidth").InnerText);

            }
        }
        #endregion
    }
}
