/*
 * Tests how CategoryHelper finds the category a form is filed under. Each test scripts a
 * FakeHostServer by method name and returns category rows packed by Rows. The first test also
 * records the order of server calls the lookup makes. The second test checks that a category the
 * server reports as gone ends in an exception.
 */
using System;
using System.Collections.Generic;
using SourceCode.Clients.Tests;
using Xunit;

namespace SourceCode.Forms.Utilities.Tests
{
    public class CategoryHelperTests
    {
        /// <summary>
        /// Packs categories into the byte stream that the category calls return. A 1 byte comes
        /// before each record and a 0 byte ends the list, so Rows() with no arguments is an empty
        /// list. Within each record, the name is written twice and the path is last.
        /// </summary>
        private static byte[] Rows(params (int id, int parent, string name, string path)[] categories)
        {
            return FakeHostServer.Answer(ax =>
            {
                foreach (var c in categories)
                {
                    ax.AddByte(1);
                    ax.AddInt32(c.id); ax.AddInt32(c.parent); ax.AddString(c.name); ax.AddString(c.name); ax.AddString("");
                    ax.AddInt32(0); ax.AddGuid(Guid.NewGuid()); ax.AddInt64(1); ax.AddString(c.path);
                }
                ax.AddByte(0);
            });
        }

        [Fact]
        public void GetFormCategory_FindsTheCategoryTheFormIsLinkedUnder()
        {
            Guid formId = Guid.NewGuid();
            var calls = new List<string>();
            // Every call's method name is appended to calls, so the final assertion can check both
            // which calls were made and their order.
            var server = new FakeHostServer((method, args) =>
            {
                calls.Add(method);
                switch (method)
                {
                    // The id 5 comes back only when the lookup asks about a "Form" object, so the
                    // helper must pass that type as the second argument.
                    case "GetCategoryDataById": return args[1].Equals("Form") ? 5 : -1;
                    case "GetCategoriesAx": return Rows((5, 2, "Reports", @"\Finance\"));
                    // One child row under category 5 is what turns HasChildren true.
                    case "GetCategoryChildrenAx": return Rows((6, 5, "2024", @"\Finance\Reports\"));
                    default: return Rows();
                }
            });

            using (var helper = new CategoryHelper(server))
            {
                CategoryHelper.Category category = helper.GetFormCategory(formId);

                // The stored path \Finance\ loses its outer backslashes and gains the category
                // name, giving Finance\Reports. FullPath puts "Public Folder" in front of that.
                Assert.Equal((5, "Reports", @"Finance\Reports", @"Public Folder\Finance\Reports", true), (category.Id, category.Name, category.Path, category.FullPath, category.HasChildren));
            }
            Assert.Equal(new[] { "GetCategoryDataById", "GetCategoriesAx", "GetCategoryDataAx", "GetCategoryChildrenAx" }, calls);
        }

        [Fact]
        public void GetFormCategory_OfACategoryThatIsGone_IsNotFound()
        {
            // The id lookup still answers 5, but DoesCategoryExist says no and every list call
            // returns an empty stream. The helper must therefore give up rather than return an
            // empty category.
            var server = new FakeHostServer((method, args) =>
                method == "GetCategoryDataById" ? 5 : method == "DoesCategoryExist" ? (object)false : Rows());

            using (var helper = new CategoryHelper(server))
            {
                var ex = Assert.Throws<Exception>(() => helper.GetFormCategory(Guid.NewGuid()));
                Assert.StartsWith("Could not find category", ex.Message);
            }
        }
    }
}
