using SourceCode.WebDesigner.DesignerPlugin.General.Validation;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class EmailValidatorTests
    {
        [Fact]
        public void An_address_with_other_text_around_it_is_refused()
        {
            // The send-task and meeting-request pages check their address box this way. The
            // call goes through IValidator: the class's control overloads name window types.
            IValidator validator = new EmailValidator();
            string message;

            Assert.True(validator.TryValidate("bob@example.com", "To", out message));
            Assert.False(validator.TryValidate("call bob@example.com now", "To", out message));
            Assert.Contains("To", message);
        }
    }
}
