/*
 * Lists meeting rooms and room lists as a service object with two List methods, GetRooms and
 * GetRoomsLists. Execute dispatches on ExecutingMethod. Each method queries MSGraphClient when
 * ServiceSettings.IsMSGraph is set, or ExchangeClient otherwise. Graph results are converted by
 * BindRooms and EWS results by BindEmailAddress. Both write the same Id, Name and EmailAddress
 * columns, so the output has one shape whichever backend answered.
 */
using System.Data;
using Res = SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Common;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    internal class RoomServiceObject : ExchangeServiceObject<RoomServiceObject.RoomMethod>
    {
        /// <summary>
        /// The numeric values are the method identifiers passed to SoFactory.CreateMethod and
        /// matched in Execute.
        /// </summary>
        internal enum RoomMethod : int
        {
            GetRooms = 0,

            GetRoomsLists = 1,
        }

        public RoomServiceObject(ExchangeServiceSettings serviceSettings)
            : base(serviceSettings)
        {
        }

        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            ServiceObject roomServiceObject = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectRoom, Res.CommonNameOf.ServiceObjectRoom, true)
                .AddProperty(Constants.ServiceProps.PropName, Res.CommonNameOf.PropName, SoType.Text, string.Empty)
                .AddProperty(Constants.ServiceProps.PropEmailAddress, Res.CommonNameOf.PropEmailAddress, SoType.Text, string.Empty);

            roomServiceObject.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(RoomServiceObject).FullName);

            Method getRoomsListsMethod = SoFactory.CreateMethod(RoomMethod.GetRoomsLists, Res.CommonNameOf.MethodGetRoomsLists, MethodType.List, string.Empty);
            roomServiceObject.Methods.Create(getRoomsListsMethod);
            getRoomsListsMethod
                .AddReturn(Constants.ServiceProps.PropName)
                .AddReturn(Constants.ServiceProps.PropEmailAddress);

            serviceInstance.ServiceObjects.Create(roomServiceObject);

            // GetRooms needs an email address as its input, which GetRooms below passes to the
            // client as the room list to query.
            Method getRoomsMethod = SoFactory.CreateMethod(RoomMethod.GetRooms, Res.CommonNameOf.MethodGetRooms, MethodType.List, string.Empty);
            roomServiceObject.Methods.Create(getRoomsMethod);
            getRoomsMethod
                .AddReturn(Constants.ServiceProps.PropName)
                .AddReturn(Constants.ServiceProps.PropEmailAddress)
                .AddInput(Constants.ServiceProps.PropEmailAddress, true);
        }

        public override DataTable Execute(ServiceObject serviceObject)
        {
            DataTable dataTable = base.Execute(serviceObject);

            // An unrecognised method leaves the table as the base class returned it.
            switch (ExecutingMethod)
            {
                case RoomMethod.GetRooms:
                    GetRooms(dataTable);
                    break;

                case RoomMethod.GetRoomsLists:
                    GetRoomsLists(dataTable);
                    break;
            }

            return dataTable;
        }

        /// <summary>
        /// Returns every room list visible to the configured account, one row per list.
        /// </summary>
        private void GetRoomsLists(DataTable resultTable)
        {
            if (ServiceSettings.IsMSGraph)
            {
                foreach (var room in MSGraphClient.GetRoomsList())
                {
                    BindRooms(resultTable, room);
                }
            }
            else
            {
                EmailAddressCollection roomsList= ExchangeClient.GetRoomsList();
                // A null collection from the EWS client produces an empty result instead of
                // failing in the loop.
                if (roomsList == null)
                {
                    return;
                }

                foreach (var eMailAddress in roomsList)
                {
                    BindEmailAddress(resultTable, eMailAddress);
                }
            }
        }

        /// <summary>
        /// Reads the required PropEmailAddress input and lists the rooms returned for that address,
        /// one row per room.
        /// </summary>
        private void GetRooms(DataTable resultTable)
        {
            string emailAddress = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropEmailAddress, true);

            if (ServiceSettings.IsMSGraph)
            {
                foreach (var Room in MSGraphClient.GetRooms(emailAddress))
                {
                    BindRooms(resultTable, Room);
                }
            }
            else
            {
                foreach (var r in ExchangeClient.GetRooms(emailAddress))
                {
                    BindEmailAddress(resultTable, r);
                }
            }
        }

        /// <summary>
        /// Maps an EWS EmailAddress into a row, using Id, Name and Address. Both arguments must be
        /// non-null.
        /// </summary>
        private void BindEmailAddress(DataTable resultTable, EmailAddress emailAddress)
        {
            Requires.NotNull(resultTable, nameof(resultTable));
            Requires.NotNull(emailAddress, nameof(emailAddress));

            DataRow row = resultTable.NewRow();
            row.SetValue(Constants.ServiceProps.PropId, emailAddress.Id);
            row.SetValue(Constants.ServiceProps.PropName, emailAddress.Name);
            row.SetValue(Constants.ServiceProps.PropEmailAddress, emailAddress.Address);

            resultTable.Rows.Add(row);
        }

        /// <summary>
        /// Maps a Graph Room into the same columns, with DisplayName taking the place of Name.
        /// </summary>
        private void BindRooms(DataTable resultTable, Microsoft.Graph.Room room)
        {
            Requires.NotNull(resultTable, nameof(resultTable));
            Requires.NotNull(room, nameof(room));

            DataRow row = resultTable.NewRow();
            row.SetValue(Constants.ServiceProps.PropId, room.Id);
            row.SetValue(Constants.ServiceProps.PropName, room.DisplayName);
            row.SetValue(Constants.ServiceProps.PropEmailAddress, room.EmailAddress);
            resultTable.Rows.Add(row);
        }
    }
}
