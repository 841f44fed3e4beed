/*
 * Checks that two object infos with the same class id, whose names differ only in letter case, are
 * equal and hash alike, so a HashSet keeps just one.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace SourceCode.Authorization.Tests.Authorization
{
    public class ObjectInfoTests
    {
        [Fact]
        public void InfosNamingOneObjectInAnotherLetterCaseAreOneEntryInAHashSet()
        {
            var classId = Guid.NewGuid();
            var infos = new HashSet<AuthorizationObjectInfo> { new AuthorizationObjectInfo("Sales Form", classId), new AuthorizationObjectInfo("SALES FORM", classId) };

            Assert.Single(infos);
        }
    }
}
