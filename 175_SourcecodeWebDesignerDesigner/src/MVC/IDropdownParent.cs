/*
 * Contract for an object that can be told to cancel a dropdown.
 */
namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IDropdownParent
    {

        void CancelDropdown();
    }
}
