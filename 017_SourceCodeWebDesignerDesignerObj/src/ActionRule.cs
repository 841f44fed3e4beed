/*
 * Models a rule that stores a participant count and a selected action in the base class's property
 * store. It is built either from a rule id, which seeds the defaults, or from a Rule XML element.
 * GetXml writes that same element shape back out. A participant count of -1 stands for "All", and
 * any other count becomes "AtLeast" with that number. PreceedingOperator values 1 and 2 map to the
 * text "And" and "Or" in both directions.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Text;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class ActionRule : Rule
    {
        #region Constructors

        /// <summary>
        /// Seeds the two properties so the getters have values before any XML is read.
        /// </summary>
        public ActionRule(long id) : base()
        {
            SetProperty("ParticipantCount", 1L);
            SetProperty("SelectedAction", string.Empty);
            Id = id;
        }

        public ActionRule(XElement el) : this(0)
        {
            // A missing ruleid attribute gives 0, while a present but non-numeric one makes
            // long.Parse throw.
            Id = (el.Attributes().Where(tmp => tmp.Name == "ruleid").Count() > 0) ? long.Parse(el.Attributes().Where(tmp => tmp.Name == "ruleid").Single().Value) : 0;
            XElement tmpEl = el.Element("BoolOp") != null ? el.Elements().Where(tmp => tmp.Name == "BoolOp").Single() : null;
            if (tmpEl != null && !string.IsNullOrEmpty(tmpEl.Value))
            {
                // Any non-empty text other than "And" is read as 2 ("Or"), and an empty or missing
                // BoolOp leaves the operator as the base class set it.
                this.PreceedingOperator = tmpEl.Value == "And" ? 1 : 2;
            }
            // A LogicalData element that is missing, empty or non-numeric all collapse to -1,
            // which GetXml writes back as "All"; for example "5" gives 5, but "x" gives -1.
            if (el.Element("LogicalData") != null)
            {
                if (!string.IsNullOrEmpty(el.Elements().Where(tmp => tmp.Name == "LogicalData").Single().Value))
                {
                    string strParticipantCount = el.Elements().Where(tmp => tmp.Name == "LogicalData").Single().Value;
                    long lParticipantCount = 0;
                    if (long.TryParse(strParticipantCount, out lParticipantCount))
                    {
                        this.ParticipantCount = lParticipantCount;
                    }
                    else
                    {
                        this.ParticipantCount = -1;
                    }
                }
                else
                {
                    this.ParticipantCount = -1;
                }
                
            }
            else
                this.ParticipantCount = -1;

            // Single throws unless exactly one Action element exists.
            this.SelectedAction = el.Elements().Where(tmp => tmp.Name == "Action").Single().Value;
        }

        #endregion

        #region Public properties

        public long ParticipantCount
        {
            get { return GetPropertyAsLong("ParticipantCount"); }
            set { SetProperty("ParticipantCount", value); }
        }

        public string SelectedAction
        {
            get { return GetPropertyAsString("SelectedAction"); }
            set { SetProperty("SelectedAction", value); }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Inverse of the mapping in the XML constructor; any other value yields an empty BoolOp
        /// element.
        /// </summary>
        private string GetBoolOp()
        {
            switch (this.PreceedingOperator)
            {
                case 1:

                    return "And";


                case 2:
                    return "Or";
                default:
                    return "";
            }

        }

        #endregion
        #region Public helpers
        internal override string GetXml()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<Rule ruleid=\"" + this.Id + "\" type=\"standard\">");
            xml.Append("<BoolOp>" + this.GetBoolOp() + "</BoolOp>");
            // With a count of 3 this branch is skipped and the output is AtLeast with LogicalData
            // 3, which the XML constructor reads back as 3.
            if (this.ParticipantCount == -1)
            {
                xml.Append("<LogicalFunc>All</LogicalFunc>");
                xml.Append("<LogicalData/>");
                
                
            }
            else
            {
                xml.Append("<LogicalFunc>AtLeast</LogicalFunc>");
                xml.Append("<LogicalData>" + this.ParticipantCount + "</LogicalData>");
            }
            // The operator is always written as Equals, whatever the input held.
            xml.Append("<Operator>Equals</Operator>");
            // The action text is placed in a CDATA section so markup characters in it are not
            // parsed.
            xml.Append("<Action><![CDATA[" + this.SelectedAction + "]]></Action>");
            xml.Append("</Rule>");
            return xml.ToString();
        }
        public override Rule Copy(bool deepClone)
        {
            // The same field-by-field copy, keeping the Id, is made for either deepClone value.
            return new ActionRule(Id)
            {
                PreceedingOperator = this.PreceedingOperator,
                ParticipantCount = this.ParticipantCount,
                SelectedAction = this.SelectedAction
            };
        }

        internal override bool IsTheSameAs(Rule rule)
        {
            ActionRule compRule = rule as ActionRule;
            if (compRule != null)
            {
                // The action names match under the current culture ignoring case, so "Approve"
                // equals "approve"; any non-ActionRule returns false.
                return
                    (this.Id == compRule.Id
                        && this.PreceedingOperator == compRule.PreceedingOperator
                        && this.ParticipantCount == compRule.ParticipantCount
                        && String.Compare(this.SelectedAction, compRule.SelectedAction, StringComparison.CurrentCultureIgnoreCase) 
                         == 0);
            }

            return false;
        }


        #endregion
    }
}
