/*
 * Compares a source service object with a target and collects the differences in one shared list.
 * The object type is checked first, then each source property and then each source method is
 * looked up on the target by display name. Missing items and type mismatches are appended as
 * ServiceObjectDifference entries, so the list is ordered as object type, then properties, then
 * methods. Only items on the source side are checked, so items that exist only on the target are
 * never reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class ServiceObjectComparer
    {
        /// <summary>
        /// Shared by every IsEquals overload and never cleared, so repeated calls to Compare on one
        /// instance keep adding to the same list.
        /// </summary>
        private List<ServiceObjectDifference> _differences;
        public ServiceObjectComparer()
        {
            _differences = new List<ServiceObjectDifference>();
        }

        /// <summary>
        /// Methods are matched by DisplayName, case-insensitively, taking the first match. A method
        /// absent on the target gives MethodMissing, and a method whose Type differs gives
        /// MethodTypeDifferent.
        /// </summary>
        private void IsEquals(ServiceObjectMethodCollection x, ServiceObjectMethodCollection y)
        {
            foreach (ServiceObjectMethod xMethod in x)
            {
                {
                    ServiceObjectMethod yMethod = y.Where(p => p.DisplayName.Equals(xMethod.DisplayName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    ServiceObjectDisplayInfo source = new ServiceObjectDisplayInfo() { Name = xMethod.DisplayName, Type = xMethod.Type.ToString() };
                    if (yMethod == null)
                    {
                        _differences.Add(new ServiceObjectDifference(ServiceObjectDifference.Source.Target, source, ServiceObjectDifference.Difference.MethodMissing));
                    }
                    else if (xMethod.Type != yMethod.Type)
                    {
                        ServiceObjectDisplayInfo target = new ServiceObjectDisplayInfo() { Name = yMethod.DisplayName, Type = yMethod.Type.ToString() };
                        _differences.Add(new ServiceObjectDifference(source, target, ServiceObjectDifference.Difference.MethodTypeDifferent));
                    }
                }
            }
        }
        private void IsEquals(ServiceObjectPropertyCollection x, ServiceObjectPropertyCollection y)
        {
            foreach (ServiceObjectProperty xProperty in x)
            {
                ServiceObjectProperty yProperty = y.Where(p => p.DisplayName.Equals(xProperty.DisplayName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                // Entries are labelled as display name followed by name in brackets. Example:
                // "First Name (firstname)".
                ServiceObjectDisplayInfo source = new ServiceObjectDisplayInfo() { Name = string.Format("{0} ({1})", xProperty.DisplayName, xProperty.Name), Type = xProperty.ServicePropertyType.ToString() };
                if (yProperty == null)
                {
                    // A property missing on the target is reported as PropertyMissing, as a
                    // missing method above is reported as MethodMissing.
                    _differences.Add(new ServiceObjectDifference(ServiceObjectDifference.Source.Target, source, ServiceObjectDifference.Difference.PropertyMissing));
                }
                else
                {
                    // A missing typeasstring element or value becomes null or empty, and then this
                    // check is skipped.
                    string sourceTypeValue = Convert.ToString(xProperty.Metadata.ServiceElements["typeasstring"]?.Value);
                    string targetTypeValue = Convert.ToString(yProperty.Metadata.ServiceElements["typeasstring"]?.Value);

                    // Checks are made in order and the first mismatch wins, so each property adds
                    // at most one difference. ServicePropertyType is compared first. Next comes
                    // typeasstring, only when both sides have a value and they differ
                    // case-insensitively. Type is compared last.
                    if (xProperty.ServicePropertyType != yProperty.ServicePropertyType)
                    {
                        ServiceObjectDisplayInfo target = new ServiceObjectDisplayInfo() { Name = string.Format("{0} ({1})", yProperty.DisplayName, yProperty.Name), Type = yProperty.ServicePropertyType.ToString() };
                        _differences.Add(new ServiceObjectDifference(source, target, ServiceObjectDifference.Difference.PropertyTypeDifferent));
                    }
                    else if (!String.IsNullOrEmpty(sourceTypeValue) && !String.IsNullOrEmpty(targetTypeValue) && !sourceTypeValue.Equals(targetTypeValue, StringComparison.OrdinalIgnoreCase))
                    {
                        source = new ServiceObjectDisplayInfo() { Name = string.Format("{0} ({1})", xProperty.DisplayName, xProperty.Name), Type = sourceTypeValue };
                        ServiceObjectDisplayInfo target = new ServiceObjectDisplayInfo() { Name = string.Format("{0} ({1})", yProperty.DisplayName, yProperty.Name), Type = targetTypeValue };
                        _differences.Add(new ServiceObjectDifference(source, target, ServiceObjectDifference.Difference.PropertyTypeDifferent));
                    }
                    else if (xProperty.Type != yProperty.Type)
                    {
                        source = new ServiceObjectDisplayInfo() { Name = string.Format("{0} ({1})", xProperty.DisplayName, xProperty.Name), Type = xProperty.Type.ToString() };
                        ServiceObjectDisplayInfo target = new ServiceObjectDisplayInfo() { Name = string.Format("{0} ({1})", yProperty.DisplayName, yProperty.Name), Type = yProperty.Type.ToString() };
                        _differences.Add(new ServiceObjectDifference(source, target, ServiceObjectDifference.Difference.PropertyTypeDifferent));
                    }
                }
            }
        }

        private void IsEquals(ServiceObject x, ServiceObject y)
        {
            // Object types are compared without regard to case, so values differing only in case
            // add no ObjectType entry.
            if (!string.Equals(x.ServiceObjectType, y.ServiceObjectType, StringComparison.OrdinalIgnoreCase))
            {
                ServiceObjectDisplayInfo source = new ServiceObjectDisplayInfo() { Name = x.Name, Type = x.ServiceObjectType.ToString() };
                ServiceObjectDisplayInfo target = new ServiceObjectDisplayInfo() { Name = y.Name, Type = y.ServiceObjectType.ToString() };
                _differences.Add(new ServiceObjectDifference(source, target, ServiceObjectDifference.Difference.ObjectType));
            }

            IsEquals(x.Properties, y.Properties);
            IsEquals(x.Methods, y.Methods);
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy, so it also holds entries from
        /// earlier calls on the same instance.
        /// </summary>
        public List<ServiceObjectDifference> Compare(ServiceObject source, ServiceObject target)
        {
            IsEquals(source, target);
            return _differences;
        }
    }
}
