/*
 * Checks the deployment data objects in their XML form. ToXmlString writes a SmartObject service
 * definition and LoadFromXmlString reads it back, while the notification service item is read from
 * XML shaped the way the designer writes it. On the read objects, a lookup by an unknown name
 * returns null instead of throwing. Parsing refuses both malformed XML and documents that carry a
 * DTD.
 */
using System;
using SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices;
using Xunit;
using NotificationServiceItem = SourceCode.Workflow.Common.DeploymentDataObjects.NotificationService.ServiceItem;

namespace SourceCode.Workflow.Common.Tests
{
    /// <summary>
    /// The deployment data objects as a deployment package carries them: written to XML and read
    /// back.
    /// </summary>
    public class DeploymentDataTests
    {
        [Fact]
        public void ASmartObjectServiceDefinitionIsWrittenToXmlAndReadBack()
        {
            // Three separate GUIDs let the assertions tell the service instance, the object and
            // the associated object apart.
            Guid instance = Guid.NewGuid(), customer = Guid.NewGuid(), order = Guid.NewGuid();
            var service = new ServiceItem { ServiceInstanceGuid = instance, UseSmartObjectServicesDesignerMapping = true };
            var item = new SmartObjectItem { Guid = customer, Name = "Customer", Displayname = "Customer" };
            // Category path entries keep their order through the round trip.
            item.CategoryPathFromRoot.Add("Workflow");
            item.CategoryPathFromRoot.Add("Reports");
            item.Properties.Add(new PropertyItem { Name = "ID", DataType = PropertyItem.PropertyDataType.Number, IsSystem = true });
            item.Methods.Add(new MethodItem { Name = "Load", Type = MethodItem.MethodType.Read });
            item.DefaultMethods.ReadMethod = "Load";
            item.Associations.Add(new AssociationItem { soGuid = order, soType = "OneToMany", soProperty = "ID" });
            item.ServiceElement.Name = "Table";
            service.SmartObjects.Add(item);

            string xml = service.ToXmlString();
            // The root element is written first, with no XML declaration or attributes in front of
            // it.
            Assert.StartsWith("<ServiceItem>", xml);

            ServiceItem read = ServiceItem.LoadFromXmlString(xml);
            // SmartObjects are found by name regardless of case: "CUSTOMER" finds the object saved
            // as "Customer".
            SmartObjectItem back = read.SmartObjects["CUSTOMER"];
            Assert.Equal(instance, read.ServiceInstanceGuid);
            Assert.True(read.UseSmartObjectServicesDesignerMapping);
            Assert.Equal(customer, back.Guid);
            Assert.Equal(new[] { "Workflow", "Reports" }, new[] { back.CategoryPathFromRoot[0], back.CategoryPathFromRoot[1] });
            Assert.Equal(PropertyItem.PropertyDataType.Number, back.Properties["ID"].DataType);
            Assert.True(back.Properties["ID"].IsSystem);
            // Property lookup is case-sensitive, unlike SmartObjects: "id" does not find "ID" and
            // gives null.
            Assert.Null(back.Properties["id"]);
            Assert.Equal(MethodItem.MethodType.Read, back.Methods[0].Type);
            Assert.Equal("Load", back.DefaultMethods.ReadMethod);
            Assert.Equal(order, back.Associations[0].soGuid);
            Assert.Equal("Table", back.ServiceElement.Name);
            // A name that was never added gives null rather than an exception.
            Assert.Null(read.SmartObjects["Order"]);
        }

        [Fact]
        public void TheNotificationSettingsTheDesignerWritesAreRead()
        {
            // PolicyMapping holds XML as escaped text, and the second item sets only Name and
            // Notify.
            const string xml = "<ServiceItem><Notifications>" +
                "<NotificationItem><Name>Approve</Name><ProcessServerFolderPath>Sales</ProcessServerFolderPath><ProcessName>Order</ProcessName>" +
                "<ActivityName>Review</ActivityName><EventName>Approve</EventName><Notify>true</Notify>" +
                "<UseCustomNotification>true</UseCustomNotification><PolicyMapping>&lt;Policy /&gt;</PolicyMapping></NotificationItem>" +
                "<NotificationItem><Name>Log</Name><Notify>false</Notify></NotificationItem>" +
                "</Notifications></ServiceItem>";

            NotificationServiceItem read = NotificationServiceItem.LoadFromXmlString(xml);

            Assert.Equal(2, read.Notifications.Count);
            Assert.Equal("Review", read.Notifications[0].ActivityName);
            Assert.True(read.Notifications[0].UseCustomNotification);
            // The escaped policy comes back unescaped, as a plain string.
            Assert.Equal("<Policy />", read.Notifications[0].PolicyMapping);
            Assert.False(read.Notifications[1].Notify);
            // A missing element reads as an empty string, not null.
            Assert.Equal(string.Empty, read.Notifications[1].ProcessName);
        }

        [Fact]
        public void MalformedOrDtdBearingDeploymentXmlIsRefused()
        {
            // An unclosed root and an internal DTD that declares an entity both end in an
            // XmlException; ThrowsAny also accepts subclasses of it.
            Assert.ThrowsAny<System.Xml.XmlException>(() => ServiceItem.LoadFromXmlString("<ServiceItem>"));
            Assert.ThrowsAny<System.Xml.XmlException>(() => NotificationServiceItem.LoadFromXmlString("<!DOCTYPE ServiceItem [<!ENTITY x \"y\">]><ServiceItem />"));
        }
    }
}
