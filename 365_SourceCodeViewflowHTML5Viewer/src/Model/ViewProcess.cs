/*
 * Builds an in-memory model of a workflow diagram and its run history from an XML stream, then
 * writes that model out as JSON. There are two parallel paths: the web path (CreateWebViewProcess,
 * then WriteWebViewJson) joins children to parents by numeric IDs, while the process path
 * (CreateProcessViewProcess, then WriteProcessViewJson) joins them by names and also reshapes each
 * line's point string around the activity boxes. Reading is a single forward pass in which each
 * element is attached to parents already held in Activities or Lines, so a parent must appear in
 * the stream before its children. After the pass, post-processing steps link event instances to
 * activity instances and copy the newest instance's status onto each activity, event and line. The
 * Activities and Lines lists keep growing across calls, so reading twice into one object adds
 * every item again.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SourceCode.Json;
using SourceCode.Forms.Utilities;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    public class ViewProcess
    {
        /// <summary>
        /// XML element names matched against reader.Name in the two reading loops; the comparison
        /// is ordinal and case-sensitive. CONST_ACT doubles as the JSON property name of the
        /// activity array.
        /// </summary>
        const String CONST_PROCESS = "Process";
        const String CONST_ACTIVITY = "Activity";
        const String CONST_ACTINST = "ActInst";
        const String CONST_LINE = "Line";
        const String CONST_EVENT = "Event";
        const String CONST_PROCESSINSTANCE = "ProcessInstance";
        const String CONST_LINEINST = "LineInst";
        const String CONST_EVENTINST = "EventInst";
        const String CONST_OUTCOME = "Outcome";
        const String CONST_ACT = "Act";
        const String CONST_VALUE = "Value";
        const String CONST_ACTINSTID = "ActInstID";
        const String CONST_LINK = "Link";
        const string CONST_CLIENTEVENT = "ClientEvent";
        const string CONST_SERVEREVENT = "ServerEvent";
        const string CONST_ANCHOR_LEFT = "Left";
        const string CONST_ANCHOR_RIGHT = "Right";
        const string CONST_ANCHOR_DOWN = "Down";
        const string CONST_ANCHOR_UP = "Up";
        /// <summary>
        /// Drawing sizes used to rebuild an activity's box: the box runs from Activity.Y down to Y
        /// + 47, and in most places 23 more for each event listed under the activity.
        /// </summary>
        const int CONST_ACTIVITY_HEIGHT = 47;
        const int CONST_EVENT_HEIGHT = 23;
        /// <summary>
        /// Vertical shift applied to a line end that sits on or beyond the top or bottom edge of
        /// its activity box, pulling it back inside by 20 units.
        /// </summary>
        const int CONST_ADJUST_HEIGHT = 20;


        /// <summary>
        /// Filled by the Process element in either reading path and written first into the JSON
        /// object.
        /// </summary>
        public Process Process { get; set; }

        /// <summary>
        /// Every activity read so far; later elements find their parent activity by searching this
        /// list, so it must already hold that activity.
        /// </summary>
        public List<Activity> Activities { get; set; }

        /// <summary>
        /// Every line read so far; line instances and coordinate adjustment look lines up here.
        /// </summary>
        public List<Line> Lines { get; set; }

        public ProcessInstance ProcessInstance { get; set; }

        /// <summary>
        /// All four properties start non-null, so the reading and writing methods can add to the
        /// lists and call into Process and ProcessInstance without null checks.
        /// </summary>
        public ViewProcess()
        {
            Process = new Process();
            Activities = new List<Activity>();
            Lines = new List<Line>();
            ProcessInstance = new ProcessInstance();
        }

        /// <summary>
        /// Updates the outcome of the activity instance
        /// </summary>
        /// <param name="actInstID">The act inst identifier.</param>
        /// <param name="value">The value.</param>
        internal void UpdateActivityInstanceOutcome(int actInstID, string value)
        {
            // Sets the outcome on every activity instance whose ActInstID matches, in every
            // activity; all other instances keep their current outcome. If no instance with that
            // ID has been read yet, the value is dropped, because the outcome is not stored
            // anywhere else.
            foreach (Activity _activity in Activities)
            {
                foreach (ActivityInstance _actInst in _activity.ActivityInstances)
                {
                    // Duplicate IDs across activities each receive the value; an ID of 0 matches
                    // any instance whose ID is 0.
                    _actInst.Outcome = _actInst.ActInstID == actInstID ? value : _actInst.Outcome;
                }
            }
        }

        /// <summary>
        /// Updates the activity instance link.
        /// </summary>
        /// <param name="links">The links.</param>
        /// <param name="eventInstances">The event instances.</param>
        internal void UpdateActivityInstanceLink(List<Link> links, List<EventInstance> eventInstances)
        {
            // For each activity instance, finds every link naming its ActInstID, then adds every
            // collected event instance whose EventInstID equals the link's EvtInstID to that
            // instance's LinkEventInstances. Two identical links add the same event instance
            // twice, and the work grows with activities × instances × links × event instances.
            foreach (Activity _act in Activities)
            {
                foreach (ActivityInstance _actInst in _act.ActivityInstances)
                {
                    foreach (Link _link in links)
                    {
                        if (_actInst.ActInstID == _link.ActInstID)
                        {
                            foreach (EventInstance _evtInst in eventInstances)
                            {
                                if (_link.EvtInstID == _evtInst.EventInstID)
                                {
                                    _actInst.LinkEventInstances.Add(_evtInst);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the web view process.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="viewProcess">The view process.</param>
        internal void CreateWebViewProcess(XmlReader reader, ViewProcess viewProcess)
        {
            // Holders for the element currently being built; each case creates a fresh object, so
            // nothing carries over between elements.
            Activity _tempAct = null;
            ActivityInstance _tempActInsts = null;
            Line _tempLine = null;
            LineInstance _tempLineInstance = null;
            Event _tempEvent = null;
            EventInstance _tempEventInst = null;
            Link _tempLink = null;

            // Event instances and links are gathered here and joined only after the whole stream
            // is read, so a Link can appear before or after the EventInst it names.
            List<EventInstance> _evtInsts = new List<EventInstance>();
            List<Link> _links = new List<Link>();


            try
            {
                // Each Read advances one node; only start tags are dispatched, and end tags, text
                // and unknown element names fall through without effect.
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            // Process data goes to the viewProcess argument's Process, while every
                            // other case updates this instance's own lists and ProcessInstance.
                            case CONST_PROCESS:
                                viewProcess.Process.CreateWebViewProcess(reader);
                                break;
                            case CONST_ACTIVITY:
                                // The activity is added immediately so that later ActInst and
                                // Event elements can find it by ActID.
                                _tempAct = new Activity();
                                _tempAct.CreateWebViewActivity(reader);
                                Activities.Add(_tempAct);
                                break;
                            case CONST_ACTINST:
                                _tempActInsts = new ActivityInstance();
                                _tempActInsts.CreateWebViewActivityInstance(reader);
                                // Attached to every activity with an equal ActID; an instance
                                // whose activity has not been read yet is attached nowhere and is
                                // lost.
                                UpdateWebViewActivityInstance(_tempActInsts);
                                break;
                            case CONST_LINE:
                                _tempLine = new Line();
                                _tempLine.CreateWebViewLine(reader);
                                Lines.Add(_tempLine);
                                break;
                            case CONST_EVENT:
                                _tempEvent = new Event();
                                _tempEvent.CreateWebViewEvent(reader);
                                // Events are kept only under their activity, matched by ActID, so
                                // an Event read before its Activity is dropped.
                                UpdateWebViewEvent(_tempEvent);
                                break;
                            case CONST_PROCESSINSTANCE:
                                ProcessInstance.CreateWebViewInstance(reader);
                                break;
                            case CONST_LINEINST:
                                _tempLineInstance = new LineInstance();
                                _tempLineInstance.CreateWebViewLineInstance(reader);
                                UpdateWebViewLineInstance(_tempLineInstance);
                                break;
                            case CONST_EVENTINST:
                                _tempEventInst = new EventInstance();
                                _tempEventInst.CreateWebViewEventInstance(reader);
                                // Attached to its Event by EventID and also kept in _evtInsts so
                                // the link join after the loop can find it.
                                UpdateWebViewEventInstance(_tempEventInst);
                                _evtInsts.Add(_tempEventInst);
                                break;
                            case CONST_OUTCOME:
                                string _outsome = reader.GetAttribute(CONST_VALUE);
                                // Convert.ToInt32 turns a missing ActInstID attribute (null) into
                                // 0 and throws FormatException on a non-numeric one, which the
                                // catch below rethrows.
                                int _actinstId =Convert.ToInt32(reader.GetAttribute(CONST_ACTINSTID));
                                // Only instances already read can receive the outcome, so Outcome
                                // elements must follow their ActInst.
                                UpdateActivityInstanceOutcome(_actinstId, _outsome);
                                break;
                            case CONST_LINK:
                                _tempLink = new Link();
                                _tempLink.CreateLink(reader);
                                _links.Add(_tempLink);
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Runs once all links and event instances are known; the three status steps that
                // follow each read only their own instance lists.
                UpdateActivityInstanceLink(_links, _evtInsts);
                UpdateWebViewLastActivityStatus();
                UpdateWebViewLatestEventStatus();
                UpdateWebViewLatestLineStatus();

            }
            catch
            {
                // The bare throw rethrows the same exception with its original stack, so parse
                // errors reach the caller unchanged.
                throw;
            }
            finally
            {
                _tempAct = null;
                _tempActInsts = null;
                _tempLine = null;
                _tempLineInstance = null;
                _tempEvent = null;
                _tempEventInst = null;
                _tempLink = null;

                _evtInsts = null;
                _links = null;
            }
        }

        /// <summary>
        /// Updates the web view last activity status.
        /// </summary>
        internal void UpdateWebViewLastActivityStatus()
        {
            // For each activity, finds its highest ActInstID and copies that instance's Status,
            // parsed by EnumParser into ActivityStatus, onto the activity. For example, instances
            // with IDs 3, 7 and 5 give the activity the status of instance 7.
            int _latestActInst = 0;
            foreach (Activity _act in Activities)
            {
                // Reset per activity so one activity's IDs never affect another; the scan starts
                // at 0, so if every ID is negative no instance matches and the status is left as
                // it was.
                _latestActInst = 0;
                foreach (ActivityInstance _actins in _act.ActivityInstances)
                {
                    _latestActInst = _latestActInst < _actins.ActInstID ? _actins.ActInstID : _latestActInst;
                }

                // An activity with no instances keeps its existing Status; if two instances share
                // the top ID, the later one in the list wins.
                foreach (ActivityInstance _actins in _act.ActivityInstances)
                {
                    _act.Status = _actins.ActInstID == _latestActInst ? EnumParser<ActivityStatus>.Parse(_actins.Status, true) : _act.Status;
                }
            }
        }

        /// <summary>
        /// Updates the web view latest event status.
        /// </summary>
        internal void UpdateWebViewLatestEventStatus()
        {
            // The running maximum is reset for each event, so each event's status follows its
            // own newest instance.
            int _latestEventInst = 0;
            foreach (Activity _act in Activities)
            {
                foreach (Event _evt in _act.Events)
                {
                    _latestEventInst = 0;
                    // With instances 12 and 15 on one event, only instance 15's status is parsed
                    // into EventStatus and kept on the event.
                    foreach (EventInstance _evtStatus in _evt.EventInst)
                    {
                        _latestEventInst = _latestEventInst < _evtStatus.EventInstID ? _evtStatus.EventInstID : _latestEventInst;
                    }

                    foreach (EventInstance _evtStatus in _evt.EventInst)
                    {
                        // An event with no instances keeps its current Status.
                        _evt.Status = _evtStatus.EventInstID == _latestEventInst ? (SourceCode.Forms.Utilities.EnumParser<EventStatus>.Parse(_evtStatus.Status, true)) : _evt.Status;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the web view latest line status.
        /// </summary>
        internal void UpdateWebViewLatestLineStatus()
        {
            // Same highest-ID rule as for activities, but the winning instance's Result string is
            // copied as it is, without parsing.
            int _latestLineInst = 0;

            foreach (Line _line in Lines)
            {
                _latestLineInst= 0;

                foreach (LineInstance _lineInstance in _line.LineInstances)
                {
                    // For example, line instances 4 and 9 leave the line with instance 9's Result;
                    // a line with no instances keeps its own Result.
                    _latestLineInst= _latestLineInst< _lineInstance.LineInstID? _lineInstance.LineInstID:_latestLineInst;
                }

                foreach (LineInstance _lineInstance in _line.LineInstances)
                {
                    _line.Result = _latestLineInst== _lineInstance.LineInstID  ? _lineInstance.Result : _line.Result;
                }
            }
        }

        /// <summary>
        /// Updates the web view event instance.
        /// </summary>
        /// <param name="eventInstance">The event instance.</param>
        internal void UpdateWebViewEventInstance(EventInstance eventInstance)
        {
            // Adds the instance to every event in every activity whose EventID matches, so an
            // EventID repeated across activities attaches the same object to each of them.
            foreach (Activity _act in Activities)
            {
                foreach (Event _evt in _act.Events)
                {
                    if (_evt.EventID == eventInstance.EventID)
                    {
                        _evt.EventInst.Add(eventInstance);
                    }
                }
            }
        }

       

        /// <summary>
        /// Updates the web view line instance.
        /// </summary>
        /// <param name="lineInstance">The line instance.</param>
        internal void UpdateWebViewLineInstance(LineInstance lineInstance)
        {
            // Matched by numeric LineID; a line instance whose line is not yet in Lines is
            // dropped.
            foreach (Line _line in Lines)
            {
                if (lineInstance.LineID == _line.LineID)
                {
                    _line.LineInstances.Add(lineInstance);
                }
            }
        }

        /// <summary>
        /// Updates the web view activity instance.
        /// </summary>
        /// <param name="activityInstance">The activity instance.</param>
        internal void UpdateWebViewActivityInstance(ActivityInstance activityInstance)
        {
            // Matched by numeric ActID against activities already read.
            foreach (Activity _act in Activities)
            {
                if (activityInstance.ActID == _act.ActID)
                {
                    _act.ActivityInstances.Add(activityInstance);
                }
            }
        }

        /// <summary>
        /// Updates the web view event.
        /// </summary>
        /// <param name="evt">The evt.</param>
        internal void UpdateWebViewEvent(Event evt)
        {
            // Adds the event to every activity with an equal ActID; this is the only place a
            // web-path event is stored.
            foreach (Activity _act in Activities)
            {
                if (evt.ActID == _act.ActID)
                {
                    _act.Events.Add(evt);
                }
            }
        }

        /// <summary>
        /// Updates the web view activity.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="viewProcess">The view process.</param>
        internal void UpdateWebViewActivity(XmlReader reader, ViewProcess viewProcess)
        {
            // The new Activity is not added to Activities here; any effect comes from
            // Activity.UpdateWebViewActivity, which receives the view process.
            Activity viewActivity = new Activity();
            viewActivity.UpdateWebViewActivity(reader, viewProcess);
        }
        /// <summary>
        /// Updates the web view line.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="viewProcess">The view process.</param>
        internal void UpdateWebViewLine(XmlReader reader, ViewProcess viewProcess)
        {
            // As with activities, the temporary Line is not stored here; Line.UpdateWebViewLine
            // receives the view process and does the work.
            Line viewLine = new Line();
            viewLine.UpdateWebViewLine(reader, viewProcess);
        }

        /// <summary>
        /// Writes the web view json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <exception cref="ArgumentNullException">writer</exception>
        internal void WriteWebViewJson(JsonWriter writer)
        {
            // The writer is checked before anything is written, so a null writer leaves no partial
            // output.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Produces one object: the Process and ProcessInstance output first, then an "Act"
            // array of activities and a "Line" array of lines, each item written by its own class.
            writer.WriteStartObject();

            //write Process
            Process.WriteWebViewJson(writer);

            //write ProcessInstance
            ProcessInstance.WriteWebViewJson(writer);

            //write Activity
            writer.WriteName(CONST_ACT);
            writer.WriteStartArray();
            foreach (Activity _activity in Activities)
            {
                _activity.WriteWebViewJson(writer);
            }
            writer.WriteEndArray();

            //write Line
            writer.WriteName(CONST_LINE);
            writer.WriteStartArray();
            foreach (Line line in Lines)
            {
                line.WriteWebViewToJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();

        }


        /// <summary>
        /// Creates the process view process.
        /// </summary>
        /// <param name="reader">The reader.</param>
        internal void CreateProcessViewProcess(XmlReader reader)
        {
            // Mirrors CreateWebViewProcess, but activities arrive as Act elements, instances are
            // joined to their parents by name rather than ID, no Event element is handled in this
            // switch, and the line coordinates are reshaped at the end.
            Activity _tempAct = null;
            ActivityInstance _tempActInsts = null;
            Line _tempLine = null;
            LineInstance _tempLineInstance = null;
            EventInstance _tempEventInst = null;
            Link _tempLink = null;

            List<EventInstance> _evtInsts = new List<EventInstance>();
            List<Link> _links = new List<Link>();

            try
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            case CONST_PROCESS:
                                // Unlike the web path, this writes into this instance's own
                                // Process, which the activities read next receive.
                                Process.CreateProcessViewProcess(reader);
                                break;
                            case CONST_ACT:
                                _tempAct = new Activity();
                                // The activity is given Process and added at once, so later
                                // ActInst and EventInst elements can find it by name.
                                _tempAct.CreateProcesViewActivity(reader, Process);
                                Activities.Add(_tempAct);
                                break;
                            case CONST_LINE:
                                _tempLine = new Line();
                                _tempLine.CreateProcessViewLine(reader);
                                Lines.Add(_tempLine);
                                break;
                            case CONST_ACTINST:
                                _tempActInsts = new ActivityInstance();
                                _tempActInsts.CreateProcessViewActivityInstance(reader);
                                // Joined to the activity whose Name equals the instance's ActName;
                                // an instance read before its activity is dropped.
                                UpdateProcessViewActivityInstance(_tempActInsts);
                                break;
                            case CONST_PROCESSINSTANCE:
                                ProcessInstance.CreateProcessViewInstance(reader);
                                break;
                            case CONST_LINEINST:
                                _tempLineInstance = new LineInstance();
                                _tempLineInstance.CreateProcessViewLineInstance(reader);
                                // Joined by line name; the line must already be in Lines.
                                UpdateProcessViewLineInstance(_tempLineInstance);
                                break;
                            case CONST_OUTCOME:
                                string _outsome = reader.GetAttribute(CONST_VALUE);
                                int _actinstId = Convert.ToInt32(reader.GetAttribute(CONST_ACTINSTID));
                                // Convert.ToInt32 gives 0 for a missing ActInstID attribute and
                                // throws on a non-numeric one; only instances already read are
                                // updated.
                                UpdateActivityInstanceOutcome(_actinstId, _outsome);
                                break;
                            case CONST_EVENTINST:
                                _tempEventInst = new EventInstance();
                                _tempEventInst.CreateProcessViewEventInstance(reader);
                                // Attached by event name and activity name, and also kept for the
                                // link join after the loop, so Link elements may come before or
                                // after their EventInst.
                                UpdateProcessViewEventInstance(_tempEventInst);
                                _evtInsts.Add(_tempEventInst);
                                break;
                            case CONST_LINK:
                                _tempLink = new Link();
                                _tempLink.CreateLink(reader);
                                _links.Add(_tempLink);
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Status steps come before the coordinate step; coordinates run last because they
                // need every activity's position, width and event count, which are final only
                // after the whole stream is read.
                UpdateProcessViewActivityInstanceLink(_links, _evtInsts);
                UpdateProcessViewLatestActivityStatus();
                UpdateProcessViewLatestEventStatus();
                UpdateProcessViewLatestLineStatus();
                UpdateProcessViewActivityEventType();
                UpdateProcessviewLineCoordinates();
            }
            catch
            {
                throw;
            }
            finally
            {
                _tempAct = null;
                _tempActInsts = null;
                _tempLine = null;
                _tempLineInstance = null;
                _tempEventInst = null;
                _tempLink = null;

                _evtInsts = null;
                _links = null;
            }
        }


        /// <summary>
        /// Adjusts the end position.
        /// </summary>
        /// <param name="line">The line.</param>
        internal void AdjustEndPosition(Line line)
        {
            // Reads the line's point list, builds a default route from the anchors when the line
            // has none, then moves the last point back inside the end activity's box and gives the
            // second-to-last point the same Y so the final segment stays flat.
            string[] _coordinates = GetLineCoordinates(line);
            // When no activity name equals line.End, a new, empty Activity is used, so the box
            // bounds come from its default values.
            Activity _lineEndAct = FindLinkedEndActivity(line);

            if (_coordinates == null)
            {
                LinePoint _anchorStartPoint = GetAnchorStartPoint(line);
                LinePoint _anchorEndPoint = GetAnchorEndPoint(line);

                // GetDefaultSteppedLine takes Y before X, which is why each anchor point is passed
                // as Y, X.
                _coordinates = GetDefaultSteppedLine(line, _anchorStartPoint.YCoordinate, _anchorStartPoint.XCoordinate, _anchorEndPoint.YCoordinate, _anchorEndPoint.XCoordinate);
            }

            if (_coordinates != null)
            {
                //lineEnd[0] is x, lineEnd[1] is y
                string[] _lineEnd = GetLineEnd(_coordinates);
                LinePoint lineEndPoint = GetCoordinate(_lineEnd);
                int _endXCoordinate = lineEndPoint.XCoordinate;
                int _endYCoordinate = lineEndPoint.YCoordinate;
                
                // Needs at least two points, since the second-to-last entry is read.
                string[] _lineEndPrevious = GetLineEndPrevious(_coordinates);
                LinePoint lineEndPreviousPoint = GetCoordinate(_lineEndPrevious);
                int _endpreviousXCoordinate = lineEndPreviousPoint.XCoordinate;
                int _endpreviousYCoordinate = lineEndPreviousPoint.YCoordinate;

                //Get the mex Height so that the line can be adjusted 
                //to the max height

                int activityMinHeight = _lineEndAct.Y;
                // Box bounds example: Y = 100 with two events gives a top of 100 and a bottom of
                // 100 + 47 + 2 × 23 = 193.
                int activityMaxHeight = _lineEndAct.Y + CONST_ACTIVITY_HEIGHT;

                //Add the height of all events
                //this will give us where the activity ends
                activityMaxHeight = activityMaxHeight +
                                    (_lineEndAct.Events.Count * CONST_EVENT_HEIGHT);



                // With the box above, an end point "300,100" is on the top edge, so it becomes
                // "300,120" and a previous point "250,80" becomes "250,120"; an end Y strictly
                // between 100 and 193 is left alone.
                if (_endYCoordinate <= activityMinHeight)
                {
                    _endYCoordinate = _endYCoordinate + CONST_ADJUST_HEIGHT;
                    _endpreviousYCoordinate = _endYCoordinate;
                }
                else if (_endYCoordinate >= activityMaxHeight)
                {
                    _endYCoordinate = _endYCoordinate - CONST_ADJUST_HEIGHT;
                    _endpreviousYCoordinate = _endYCoordinate;
                }
                string _newlineEndCoordinates = _endXCoordinate + "," + _endYCoordinate;
                string _newlineEndPreviousCoordinates = _endpreviousXCoordinate + "," + _endpreviousYCoordinate;

                // The two edited points replace the last two entries, and the list is joined back
                // into the "x,y+x,y" form.
                _coordinates[_coordinates.Length - 1] = _newlineEndCoordinates;
                _coordinates[_coordinates.Length - 2] = _newlineEndPreviousCoordinates;

                line.Coordinates = GetNewCoordinates(_coordinates);

            }
        }

        /// <summary>
        /// Adjusts the start position.
        /// </summary>
        /// <param name="line">The line.</param>
        internal void AdjustStartPosition(Line line)
        {
            // Same rule as AdjustEndPosition applied to the other end: the first point is moved
            // inside the start activity's box and the second point takes its Y, so the first
            // segment stays flat.
            string[] _coordinates = GetLineCoordinates(line);
            Activity _lineStartAct = FindLinkedStartActivity(line);

            if (_coordinates == null)
            {
                LinePoint _anchorStartPoint = GetAnchorStartPoint(line);
                LinePoint _anchorEndPoint = GetAnchorEndPoint(line);

                _coordinates = GetDefaultSteppedLine(line, _anchorStartPoint.YCoordinate, _anchorStartPoint.XCoordinate, _anchorEndPoint.YCoordinate, _anchorEndPoint.XCoordinate);
            }

            if (_coordinates != null)
            {

                //lineStart[0] is x, lineStart[1] is y
                string[] _lineStart = GetLineStart(_coordinates);
                LinePoint lineStartPoint = GetCoordinate(_lineStart);
                int _startXCoordinate = lineStartPoint.XCoordinate;
                int _startYCoordinate = lineStartPoint.YCoordinate;
                
                // Needs at least two points, since index 1 is read.
                string[] _lineStartNext = GetLineStartNext(_coordinates);
                LinePoint lineStartNextPoint = GetCoordinate(_lineStartNext);
                int _startnextXCoordinate = lineStartNextPoint.XCoordinate;
                int _startnextYCoordinate = lineStartNextPoint.YCoordinate;

                //Get the mex Height so that the line can be adjusted 
                //to the max height
                int activityMinHeight = _lineStartAct.Y;
                int activityMaxHeight = _lineStartAct.Y + CONST_ACTIVITY_HEIGHT;

                //Add the height of all events
                //this will give us where the activity ends
                activityMaxHeight = activityMaxHeight +
                                    (_lineStartAct.Events.Count * CONST_EVENT_HEIGHT);

                // For example, start box Y = 50 with no events spans 50 to 97; a start Y of 97
                // becomes 77 and the next point's Y also becomes 77.
                if (_startYCoordinate <= activityMinHeight)
                {
                    _startYCoordinate = _startYCoordinate + CONST_ADJUST_HEIGHT;
                    _startnextYCoordinate = _startYCoordinate;
                }
                else if (_startYCoordinate >= activityMaxHeight)
                {
                    _startYCoordinate = _startYCoordinate - CONST_ADJUST_HEIGHT;
                    _startnextYCoordinate = _startYCoordinate;
                }
                string _newLineStartCoordinates = _startXCoordinate + "," + _startYCoordinate;
                string _newLineStartNextCoordinates = _startnextXCoordinate + "," + _startnextYCoordinate;

                // Only the first two entries change; the rest of the route is kept.
                _coordinates[0] = _newLineStartCoordinates;
                _coordinates[1] = _newLineStartNextCoordinates;

                line.Coordinates = GetNewCoordinates(_coordinates);
            }

        }

        /// <summary>
        /// Adjusts the down start position.
        /// </summary>
        /// <param name="line">The line.</param>
        internal void AdjustDownStartPosition(Line line)
        {
            // Pins the first point's Y to the bottom of the start activity's box (Y + 47),
            // ignoring events, and keeps its X; the second point is not touched.
            string[] _coordinates = GetLineCoordinates(line);
            Activity _lineStartAct = FindLinkedStartActivity(line);

            if (_coordinates == null)
            {
                LinePoint _anchorStartPoint = GetAnchorStartPoint(line);
                LinePoint _anchorEndPoint = GetAnchorEndPoint(line);

                _coordinates = GetDefaultSteppedLine(line, _anchorStartPoint.YCoordinate, _anchorStartPoint.XCoordinate, _anchorEndPoint.YCoordinate, _anchorEndPoint.XCoordinate);
            }
            if (_coordinates != null)
            {
                string[] _lineStart = GetLineStart(_coordinates);
                LinePoint lineStartPoint = GetCoordinate(_lineStart);
                int _startXCoordinate = lineStartPoint.XCoordinate;
                int _startYCoordinate = lineStartPoint.YCoordinate;

                // For example, an activity at Y = 200 gives the start point Y = 247 regardless of
                // what the stored Y was.
                _startYCoordinate = _lineStartAct.Y + CONST_ACTIVITY_HEIGHT;
                string _newLineStartCoordinates = _startXCoordinate + "," + _startYCoordinate;

                _coordinates[0] = _newLineStartCoordinates;
                line.Coordinates = GetNewCoordinates(_coordinates);
            }

        }

        /// <summary>
        /// Builds a route as "x,y" strings from the start anchor point to the end anchor point.
        /// With any start anchor other than Down, it is just the two endpoints. With Down, it first
        /// drops 15 below the start, then adds a horizontal leg and, when the end lies above the
        /// start, a detour through the horizontal midpoint to 15 above the end.
        /// </summary>
        private string[] GetDefaultSteppedLine(Line line, int defaultStartY, int defaultStartX, int defaultEndY, int defaultEndX)
        {
            Activity _lineEndAct = FindLinkedEndActivity(line);
            Activity _lineStartAct = FindLinkedStartActivity(line);

            List<String> _coordinates = new List<String>();

            _coordinates.Add(String.Format("{0},{1}", defaultStartX, defaultStartY));

            // Example with a Down start at (100,147), an end at (300,300) and the end activity
            // lower than the start activity: the points are 100,147, 100,162, then 147 + 153/2 =
            // 223 gives 100,223, then 300,223 and 300,300.
            if (line.AnchorStart == CONST_ANCHOR_DOWN)
            {
                int _pointY;

                _pointY = defaultStartY + 15;
                //Start always DOWN
                _coordinates.Add(String.Format("{0},{1}", defaultStartX, _pointY));

                // The comparison is between the activities' Y values, not the anchor points. When
                // the end activity is not lower, _pointY stays at start + 15, so the same point is
                // added twice.
                if (_lineEndAct.Y > _lineStartAct.Y)
                {
                    _pointY = defaultStartY + (defaultEndY - defaultStartY) / 2;
                }

                _coordinates.Add(String.Format("{0},{1}", defaultStartX, _pointY));

                // Example: start (100,147), end (300,50), end activity higher. The points are
                // 100,147, 100,162, 100,162, then the mid X 100 + 200/2 = 200 gives 200,162, then
                // 200,35 (50 − 15), 300,35 and 300,50.
                if (defaultEndY < defaultStartY)
                {
                    int _pointX; //Switch X Coordinates for this scenario only

                    _pointX = defaultStartX + (defaultEndX - defaultStartX) / 2;

                    _coordinates.Add(String.Format("{0},{1}", _pointX, _pointY));

                    _pointY = defaultEndY - 15;
                    _coordinates.Add(String.Format("{0},{1}", _pointX, _pointY));
                }

                _coordinates.Add(String.Format("{0},{1}", defaultEndX, _pointY));

            }

            // Every route ends on the exact end anchor point, so the result always has at least
            // two entries and is never null.
            _coordinates.Add(String.Format("{0},{1}", defaultEndX, defaultEndY));

            return _coordinates.ToArray();
        }

        /// <summary>
        /// Adjusts the down end position.
        /// </summary>
        /// <param name="line">The line.</param>
        internal void AdjustDownEndPosition(Line line)
        {
            // Pins the last point's Y to the bottom of the end activity's box (Y + 47), keeping
            // its X; the earlier points are left as they are.
            string[] _coordinates = GetLineCoordinates(line);
            Activity _lineEndAct = FindLinkedEndActivity(line);

            if (_coordinates == null)
            {
                LinePoint _anchorStartPoint = GetAnchorStartPoint(line);
                LinePoint _anchorEndPoint = GetAnchorEndPoint(line);

                _coordinates = GetDefaultSteppedLine(line, _anchorStartPoint.YCoordinate, _anchorStartPoint.XCoordinate, _anchorEndPoint.YCoordinate, _anchorEndPoint.XCoordinate);
            }

            if (_coordinates != null)
            {
                    //lineEnd[0] is x, lineEnd[1] is y
                string[] _lineEnd = GetLineEnd(_coordinates);
                LinePoint lineEndPoint = GetCoordinate(_lineEnd);
                int _endXCoordinate = lineEndPoint.XCoordinate;
                int _endYCoordinate = lineEndPoint.YCoordinate;

                _endYCoordinate = _lineEndAct.Y + CONST_ACTIVITY_HEIGHT;
                string _newLineEndCoordinates = _endXCoordinate + "," + _endYCoordinate;

                _coordinates[_coordinates.Length - 1] = _newLineEndCoordinates;
                line.Coordinates = GetNewCoordinates(_coordinates);
            }
        }


        /// <summary>
        /// Adjusts the horizontal line.
        /// </summary>
        /// <param name="line">The line.</param>
        internal void AdjustHorizontalLine(Line line)
        {
            // Rebuilds a two-point line into a four-point elbow: start, (mid X, start Y), (mid X,
            // end Y), end, after pulling each end inside its activity's box. Lines with any other
            // number of points are left unchanged.
            string[] _coordinates = GetLineCoordinates(line);
            Activity _lineStartAct = FindLinkedStartActivity(line);
            Activity _lineEndAct = FindLinkedEndActivity(line);

            if (_coordinates == null)
            {
                LinePoint _anchorStartPoint = GetAnchorStartPoint(line);
                LinePoint _anchorEndPoint = GetAnchorEndPoint(line);
                _coordinates = GetDefaultSteppedLine(line, _anchorStartPoint.YCoordinate, _anchorStartPoint.XCoordinate, _anchorEndPoint.YCoordinate, _anchorEndPoint.XCoordinate);
            }
            // Relies on _coordinates being non-null here, which holds because the default route is
            // built above whenever the line had none.
            if (_coordinates.Length == 2)
            {
                string[] _lineStart = GetLineStart(_coordinates);
                LinePoint lineStartPoint = GetCoordinate(_lineStart);
                int _startXCoordinate = lineStartPoint.XCoordinate;
                int _startYCoordinate = lineStartPoint.YCoordinate;

                string[] _lineEnd = _coordinates[1].Split(',');
                LinePoint lineEndPoint = GetCoordinate(_lineEnd);
                int _endXCoordinate = lineEndPoint.XCoordinate;
                int _endYCoordinate = lineEndPoint.YCoordinate;


                // Integer midpoint: a start X of 100 and an end X of 301 give 200, and both middle
                // points share it.
                int _pointXFirst = (_startXCoordinate + _endXCoordinate) / 2;
                int _pointYFirst = _startYCoordinate; ;
                int _pointXSecond = (_startXCoordinate + _endXCoordinate) / 2;
                int _pointYSecond = _endYCoordinate;

                //activity start MinHeight
                int _activityStartMinHeight = _lineStartAct.Y;
                //activity start MaxHeight
                int _activityStartMaxHeight = _lineStartAct.Y + CONST_ACTIVITY_HEIGHT;
                //activity end MinHeight
                int _activityEndMinHeight = _lineEndAct.Y;

                //activity end MaxHeight
                int _activityEndMaxHeight = _lineEndAct.Y + CONST_ACTIVITY_HEIGHT;

                //If the event count is more then one
                //then multiply the event height by count
                //this will give us where the activity ends
                if (_lineStartAct.Max == 1)
                {
                    _activityStartMaxHeight = _activityStartMaxHeight +
                                        (_lineStartAct.Events.Count * CONST_EVENT_HEIGHT);
                }

                //If the event count is more then one
                //then multiply the event height by count
                //this will give us where the activity ends
                if (_lineEndAct.Max == 1)
                {
                    _activityEndMaxHeight = _activityEndMaxHeight +
                                        (_lineEndAct.Events.Count * CONST_EVENT_HEIGHT);
                }

                // Each end is checked against its own activity's box and moved by 20 as in the
                // other adjust methods, and its adjacent middle point follows the new Y.
                if (_startYCoordinate <= _activityStartMinHeight)
                {
                    _startYCoordinate = _startYCoordinate + CONST_ADJUST_HEIGHT;
                    _pointYFirst = _startYCoordinate;
                }
                else if (_startYCoordinate >= _activityStartMaxHeight)
                {
                    _startYCoordinate = _startYCoordinate - CONST_ADJUST_HEIGHT;
                    _pointYFirst = _startYCoordinate;
                }

                if (_endYCoordinate <= _activityEndMinHeight)
                {
                    _endYCoordinate = _endYCoordinate + CONST_ADJUST_HEIGHT;
                    _pointYSecond = _endYCoordinate;
                }
                else if (_endYCoordinate >= _activityEndMaxHeight)
                {
                    _endYCoordinate = _endYCoordinate - CONST_ADJUST_HEIGHT;
                    _pointYSecond = _endYCoordinate;
                }

                string _newCoordinates = String.Empty;

                // For example, start (100,120) and end (300,160) inside their boxes give
                // "100,120+200,120+200,160+300,160".
                if (_startYCoordinate == _endYCoordinate)
                {
                    _newCoordinates = _startXCoordinate + "," +
                    _startYCoordinate + "+" +
                    _pointXFirst + "," +
                    _startYCoordinate + "+" +
                    _pointXSecond + "," +
                    _endYCoordinate + "+" +
                    _endXCoordinate + "," +
                    _endYCoordinate;
                }
                else
                {
                    _newCoordinates = _startXCoordinate + "," +
                    _startYCoordinate + "+" +
                    _pointXFirst + "," +
                    _pointYFirst + "+" +
                    _pointXSecond + "," +
                    _pointYSecond + "+" +
                    _endXCoordinate + "," +
                    _endYCoordinate;
                }




                // This string replaces whatever AdjustStartPosition and AdjustEndPosition wrote
                // earlier for the same line in UpdateProcessviewLineCoordinates.
                line.Coordinates = _newCoordinates;

            }
        }


        /// <summary>
        /// Joins points with '+' and trims the trailing separator: ["1,2","3,4"] gives "1,2+3,4",
        /// and an empty array gives an empty string.
        /// </summary>
        private string GetNewCoordinates(string[] lineCoordinates)
        {
            string _newcoordinates = String.Empty;

            foreach (string coordinate in lineCoordinates)
            {
                _newcoordinates += coordinate + "+";
            }

            return _newcoordinates.TrimEnd('+');
        }

        /// <summary>
        /// Maps the start anchor name to a point on the start activity: Up is top-centre, Down is Y
        /// + 47 at the centre, and Left and Right are Y + 23 on the left or right edge. For
        /// example, X = 100, Y = 200 and Width = 120 with Right give (220,223); any other anchor
        /// value leaves (0,0).
        /// </summary>
        private LinePoint GetAnchorStartPoint(Line line)
        {
            LinePoint _startPoint = new LinePoint();
            Activity _lineStartAct = FindLinkedStartActivity(line);


            if (line.AnchorStart == CONST_ANCHOR_UP)
            {
                _startPoint.YCoordinate = _lineStartAct.Y;
                _startPoint.XCoordinate = _lineStartAct.X + _lineStartAct.Width / 2;
            }

            if (line.AnchorStart == CONST_ANCHOR_DOWN)
            {
                _startPoint.YCoordinate = _lineStartAct.Y + CONST_ACTIVITY_HEIGHT;
                _startPoint.XCoordinate = _lineStartAct.X + _lineStartAct.Width / 2;
            }
            if (line.AnchorStart == CONST_ANCHOR_LEFT)
            {
                _startPoint.YCoordinate = _lineStartAct.Y + CONST_EVENT_HEIGHT;
                _startPoint.XCoordinate = _lineStartAct.X;
            }
            if (line.AnchorStart == CONST_ANCHOR_RIGHT)
            {
                _startPoint.YCoordinate = _lineStartAct.Y + CONST_EVENT_HEIGHT;
                _startPoint.XCoordinate = _lineStartAct.X + _lineStartAct.Width;
            }

            return _startPoint;
        }

        /// <summary>
        /// Same anchor mapping as GetAnchorStartPoint, applied to the end anchor and the end
        /// activity.
        /// </summary>
        private LinePoint GetAnchorEndPoint(Line line)
        {
            LinePoint _endPoint = new LinePoint();
            Activity _lineEndAct = FindLinkedEndActivity(line);
            if (line.AnchorEnd == CONST_ANCHOR_UP)
            {
                _endPoint.YCoordinate = _lineEndAct.Y;
                _endPoint.XCoordinate = _lineEndAct.X + _lineEndAct.Width / 2;
            }

            if (line.AnchorEnd == CONST_ANCHOR_DOWN)
            {
                _endPoint.YCoordinate = _lineEndAct.Y + CONST_ACTIVITY_HEIGHT;
                _endPoint.XCoordinate = _lineEndAct.X + _lineEndAct.Width / 2;
            }
            if (line.AnchorEnd == CONST_ANCHOR_LEFT)
            {
                _endPoint.YCoordinate = _lineEndAct.Y + CONST_EVENT_HEIGHT;
                _endPoint.XCoordinate = _lineEndAct.X;
            }
            if (line.AnchorEnd == CONST_ANCHOR_RIGHT)
            {
                _endPoint.YCoordinate = _lineEndAct.Y + CONST_EVENT_HEIGHT;
                _endPoint.XCoordinate = _lineEndAct.X + _lineEndAct.Width;
            }

            return _endPoint;
        }

        /// <summary>
        /// Each point must be two integers, "x,y": int.Parse throws on other text, and fewer than
        /// two parts throws IndexOutOfRangeException.
        /// </summary>
        private LinePoint GetCoordinate(string[] lineEnd)
        {
            return new LinePoint()
            {
                XCoordinate = int.Parse(lineEnd[0]),
                YCoordinate = int.Parse(lineEnd[1])
            };
        }

        /// <summary>
        /// Returns the second-to-last point split into x and y, or null when there is no point
        /// list.
        /// </summary>
        private string[] GetLineEndPrevious(string[] lineCordinates)
        {
            string[] _lineNextCoordinates = null;

            if (lineCordinates != null)
            {
                _lineNextCoordinates = lineCordinates[lineCordinates.Length - 2].Split(',');
            }        
            

            return _lineNextCoordinates;
        }


        /// <summary>
        /// Returns the last point split into x and y, or null when there is no point list.
        /// </summary>
        private string[] GetLineEnd(string[] lineCordinates)
        {
            string[] _lineEndCoordinates = null;

            if (lineCordinates != null)
            { 
                _lineEndCoordinates = lineCordinates[lineCordinates.Length - 1].Split(',');
            }

            return _lineEndCoordinates;

        }

        //Break string array of coordinates
        private string[] GetLineCoordinates(Line line)
        {
            // Null when the line or its Coordinates is null; callers treat null as "build the
            // default route".
            string[] _lineCoordinates = null;

            if (line?.Coordinates != null)
            { 
                _lineCoordinates = line.Coordinates.Split(new char[] { '+' });
            }

            return _lineCoordinates;
        }

        /// <summary>
        /// Second point of the list split into x and y; the list must hold at least two entries.
        /// </summary>
        private string[] GetLineStartNext(string[] lineCordinates)
        {
            return lineCordinates[1].Split(',');
        }

        /// <summary>
        /// First point of the list split into x and y.
        /// </summary>
        private string[] GetLineStart(string[] lineCordinates)
        {
            return lineCordinates[0].Split(',');
        }

        /// <summary>
        /// Scans all activities without stopping, so when several share the name the last one wins;
        /// if none matches, a new Activity is returned instead of null.
        /// </summary>
        private Activity FindLinkedStartActivity(Line line)
        {
            Activity _act = new Activity();

            foreach(Activity activity in Activities)
            {
                if (activity.Name == line.Start)
                {
                    _act = activity;
                }
            }

            return _act;
        }

        /// <summary>
        /// Finds the linked end activity.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        private Activity FindLinkedEndActivity(Line line)
        {
            // Stops at the first activity whose name equals line.End, unlike the start lookup,
            // which keeps the last match; if none matches, a new Activity is returned.
            Activity _act = new Activity();

            foreach (Activity activity in Activities)
            {
                if (activity.Name == line.End)
                {
                    _act = activity;
                    break;
                }
            }

            return _act;
        }

        /// <summary>
        /// Updates the processview coordinates.
        /// </summary>
        internal void UpdateProcessviewLineCoordinates()
        {
            // Each rule reads line.Coordinates as left by the rule before it, so several can
            // reshape one line in turn. For example, a Left start with a Down end runs
            // AdjustStartPosition, then AdjustDownEndPosition. Up anchors get no adjustment.
            foreach (Line line in Lines)
            {
                if (line.AnchorStart == CONST_ANCHOR_LEFT || line.AnchorStart == CONST_ANCHOR_RIGHT)
                {
                    AdjustStartPosition(line);
                }

                if (line.AnchorEnd == CONST_ANCHOR_LEFT || line.AnchorEnd == CONST_ANCHOR_RIGHT)
                {
                    AdjustEndPosition(line);
                }

                // A Left–Right or Right–Left line has already passed through both side adjustments
                // above, and AdjustHorizontalLine then acts only if the line still has exactly two
                // points.
                if ((line.AnchorStart == CONST_ANCHOR_LEFT && line.AnchorEnd == CONST_ANCHOR_RIGHT) ||
                    (line.AnchorEnd == CONST_ANCHOR_LEFT && line.AnchorStart == CONST_ANCHOR_RIGHT))
                {
                    AdjustHorizontalLine(line);
                }

                if (line.AnchorStart == CONST_ANCHOR_DOWN)
                {
                    AdjustDownStartPosition(line);
                }

                if (line.AnchorEnd == CONST_ANCHOR_DOWN)
                {
                    AdjustDownEndPosition(line);
                }
            }
        }



        /// <summary>
        /// Updates the process view activity instance link.
        /// </summary>
        /// <param name="links">The links.</param>
        /// <param name="eventInstances">The event instances.</param>
        internal void UpdateProcessViewActivityInstanceLink(List<Link> links, List<EventInstance> eventInstances)
        {
            // Same join as UpdateActivityInstanceLink: an event instance is added once for each
            // matching link, so duplicate links add it again.
            foreach (Activity _act in Activities)
            {
                foreach (ActivityInstance _actInst in _act.ActivityInstances)
                {
                    foreach (Link _link in links)
                    {
                        if (_actInst.ActInstID == _link.ActInstID)
                        {
                            foreach (EventInstance _evtInst in eventInstances)
                            {
                                if (_link.EvtInstID == _evtInst.EventInstID)
                                {
                                    _actInst.LinkEventInstances.Add(_evtInst);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the process view latest activity status.
        /// </summary>
        internal void UpdateProcessViewLatestActivityStatus()
        {
            // Highest ActInstID per activity decides its status; an activity with no instances
            // keeps its current status.
            int _latestActInst = 0;
            foreach (Activity _act in Activities)
            {
                _latestActInst = 0;
                foreach (ActivityInstance _actins in _act.ActivityInstances)
                {
                    if (_latestActInst < _actins.ActInstID)
                    {
                        _latestActInst = _actins.ActInstID;
                    }
                }

                foreach (ActivityInstance _actins in _act.ActivityInstances)
                {
                    _act.Status = _actins.ActInstID == _latestActInst ? EnumParser<ActivityStatus>.Parse(_actins.Status, true) : _act.Status;
                }
            }
        }

        /// <summary>
        /// Updates the process view activity event type.
        /// </summary>
        internal void UpdateProcessViewActivityEventType()
        {
            // Every activity becomes a server-event activity unless at least one of its events has
            // type ClientEvent; the first such event ends the scan.
            foreach (Activity _activity in Activities)
            {
                _activity.Type = CONST_SERVEREVENT;
                foreach (Event _evt in _activity.Events)
                {
                    if (_evt.Type == EventType.ClientEvent)
                    {
                        _activity.Type = CONST_CLIENTEVENT;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the process view latest event status.
        /// </summary>
        internal void UpdateProcessViewLatestEventStatus()
        {
            // Resets for each event, so each event's status comes from its own highest
            // EventInstID; an event with no instances keeps its current status.
            int _latestEventInst = 0;
            foreach (Activity _act in Activities)
            {
                foreach (Event _evt in _act.Events)
                {
                    _latestEventInst = 0;
                    foreach (EventInstance _evtStatus in _evt.EventInst)
                    {
                        if (_latestEventInst < _evtStatus.EventInstID)
                        {
                            _latestEventInst = _evtStatus.EventInstID;
                        }
                    }

                    foreach (EventInstance _evtStatus in _evt.EventInst)
                    {
                        _evt.Status = _evtStatus.EventInstID == _latestEventInst ? (SourceCode.Forms.Utilities.EnumParser<EventStatus>.Parse(_evtStatus.Status, true)) : _evt.Status;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the process view latest line status.
        /// </summary>
        internal void UpdateProcessViewLatestLineStatus()
        {
            // Highest LineInstID per line decides its Result, which is copied without parsing.
            int _latestLineInst = 0;

            foreach (Line _line in Lines)
            {
                _latestLineInst = 0;

                foreach (LineInstance _lineInstance in _line.LineInstances)
                {
                    if (_latestLineInst < _lineInstance.LineInstID)
                    {
                         _latestLineInst = _lineInstance.LineInstID;
                    }
                }

                foreach (LineInstance _lineInstance in _line.LineInstances)
                {
                    _line.Result = _latestLineInst == _lineInstance.LineInstID ? _lineInstance.Result : _line.Result;
                }
            }
        }

        /// <summary>
        /// Updates the process view activity instance.
        /// </summary>
        /// <param name="activityInstance">The activity instance.</param>
        internal void UpdateProcessViewActivityInstance(ActivityInstance activityInstance)
        {
            // Joined by name: added to every activity whose Name equals ActName, so duplicate
            // activity names each receive the instance.
            foreach (Activity _act in Activities)
            {
                if (activityInstance.ActName == _act.Name)
                {
                    _act.ActivityInstances.Add(activityInstance);
                }
            }
        }

        /// <summary>
        /// Updates the process view line instance.
        /// </summary>
        /// <param name="lineInstance">The line instance.</param>
        internal void UpdateProcessViewLineInstance(LineInstance lineInstance)
        {
            // Added to every line whose Name equals LineName; a line instance read before its line
            // is dropped.
            foreach (Line _line in Lines)
            {
                if (lineInstance.LineName == _line.Name)
                {
                    _line.LineInstances.Add(lineInstance);
                }
            }
        }

        /// <summary>
        /// Updates the process view event instance.
        /// </summary>
        /// <param name="eventInstance">The event instance.</param>
        internal void UpdateProcessViewEventInstance(EventInstance eventInstance)
        {
            // An event instance matches only when both the event name and the activity name agree,
            // so events with the same name under different activities stay apart.
            foreach (Activity _act in Activities)
            {
                foreach (Event _evt in _act.Events)
                {
                    if (_evt.Name == eventInstance.EventName && _act.Name == eventInstance.ActName)
                    {
                        _evt.EventInst.Add(eventInstance);
                        // Overwritten by each matching instance in stream order, so the flag shows
                        // whether the last instance read for that activity had the exact status
                        // string "Error", not whether the newest by ID did.
                        _act.isError = (eventInstance.Status == "Error");
                    }
                }
            }
        }

        /// <summary>
        /// Writes the process view json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <exception cref="ArgumentNullException">writer</exception>
        internal void WriteProcessViewJson(JsonWriter writer)
        {
            // Checked before anything is written, so a null writer leaves no partial output.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Same object shape as the web output, "Act" and "Line" arrays after the process data,
            // but each item is written by its process-view method.
            writer.WriteStartObject();

            //write Process
            Process.WriteProcessViewJson(writer);

            //write ProcessInstance
            ProcessInstance.WriteProcessViewJson(writer);

            //write Activity
            writer.WriteName(CONST_ACT);
            writer.WriteStartArray();
            foreach (Activity _activity in Activities)
            {
                _activity.WriteProcessViewJson(writer);
            }
            writer.WriteEndArray();

            //write Line
            writer.WriteName(CONST_LINE);
            writer.WriteStartArray();
            foreach ( Line line in Lines)
            {
                line.WriteProcessViewToJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();

        }


        /// <summary>
        /// A mutable x,y pair; both values are 0 until set, which is what an unmatched anchor name
        /// returns.
        /// </summary>
        private class LinePoint
        {
            public int XCoordinate { get; set; }
            public int YCoordinate { get; set; }
        }
        
    }
}
