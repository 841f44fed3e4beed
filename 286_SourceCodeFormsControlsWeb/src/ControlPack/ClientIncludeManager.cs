/*
 * Keeps a fixed registry that maps each client include type to the embedded script and stylesheet
 * resource names it needs at design time. The constructor fills the registry once through
 * Register, and Validate then rejects any type that appears twice. One shared manager is built on
 * the first read of Instance. ClientIncludeItem is how a control states which include type it
 * wants, and whether it wants it at design time, at runtime or both.
 */
using SourceCode.Forms.Controls.Web.SDK;
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class ClientIncludeManager
    {
        /// <summary>
        /// Registry entries in the order they were added; only Register adds to the list, and the
        /// constructor calls Register exactly once.
        /// </summary>
        private List<Item> _items;

        /// <summary>
        /// Creates a instance of the icludes that are needed.  Registers the include to te data structure
        /// </summary>
        public ClientIncludeManager()
        {
            _items = new List<Item>();
            // Register ends by calling Validate, so a repeated include type makes this constructor
            // throw InvalidOperationException, and the first read of Instance throws with it.
            Register();
        }

        public void AddFramework(ClientIncludeItem item, BaseControl baseControl)
        {
        }

        /// <summary>
        /// Register all the includes
        /// </summary>
        private void Register()
        {
            // Each entry holds manifest names of embedded resources in DesignPaths; no entry here
            // sets RuntimePaths.
            _items.Add(new Item(IncludeType.jQueryMouseWheel)
            {
                DesignPaths = new string[]
                {
                    "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.jquery.mousewheel.min.js"
                },
            });

            _items.Add(new Item(IncludeType.SimpleBar)
            {
                DesignPaths = new string[]
                {
                    "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.SimpleBar.js",
                    "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.SimpleBar.css"
                }
            });

            _items.Add(new Item(IncludeType.KendoUI)
            {
                DesignPaths = new string[]
                {
                    "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.kendo.default.main.min.css",
                    "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.kendo.custom.2026.3.811.min.js"
                }
            });

            _items.Add(new Item(IncludeType.Velocity)
            {
                DesignPaths = new string[] { "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.Velocity.js" },
            });

            _items.Add(new Item(IncludeType.EventUtil106)
            {
                DesignPaths = new string[] { "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.EventUtil106.js" },
            });

            _items.Add(new Item(IncludeType.SettingsUtil)
            {
                DesignPaths = new string[] { "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.SettingsUtil.js" },
            });

            _items.Add(new Item(IncludeType.TreeUtil)
            {
                DesignPaths = new string[] { "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.TreeUtil.js" },
            });

            _items.Add(new Item(IncludeType.MultiDataSourceEventHelper)
            {
                DesignPaths = new string[] { "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.MultiDataSourceEventHelper.js" },
            });

            _items.Add(new Item(IncludeType.SearchBar)
            {
                DesignPaths = new string[]
                {
                    "SourceCode.Forms.Controls.Web.ControlPack.Common.SearchBar.Resources.Scripts.SearchBar.js",
                    "SourceCode.Forms.Controls.Web.ControlPack.Common.SearchBar.Resources.Styles.SearchBar.css"
                }
            });

            _items.Add(new Item(IncludeType.DataSourceConfig)
            {
                DesignPaths = new string[] { "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.DataSourceConfig.js" },
            });

            _items.Add(new Item(IncludeType.UserProfileLoader)
            {
                DesignPaths = new string[] { "SourceCode.Forms.Controls.Web.ControlPack.Common.Users.Resources.JS.UserProfileLoader.js" }
            });

            _items.Add(new Item(IncludeType.AnimationNotify)
            {
                DesignPaths = new string[] { "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.AnimationNotify.js" },
            });

            // Validate runs after every Add so that all twelve entries are checked; an entry added
            // below this call would not be checked for duplicates.
            this.Validate();
        }

        /// <summary>
        /// Validates the items to make sure that a particular type is only registered once!
        /// </summary>
        private void Validate()
        {
            // Builds a list of accepted items and compares each new item's Type against every item
            // already accepted. For example, a second SimpleBar entry would find the first one and
            // throw, with the type named in the message.
            List<Item> distinctClientFrameworkList = new List<Item>();
            foreach (Item item in this._items)
            {
                bool found = false;
                foreach (Item item2 in distinctClientFrameworkList)
                {
                    if (item2.Type == item.Type)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    distinctClientFrameworkList.Add(item);
                }
                else
                {
                    throw new InvalidOperationException("The ClientFramework has already been added! " + item.Type);
                }
            }
        }

        //Singleton instance
        private static ClientIncludeManager _instance;
        /// <summary>
        /// Builds the shared manager the first time this is read and returns that same object on
        /// every later read.
        /// </summary>
        public static ClientIncludeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ClientIncludeManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A private registry entry. Type can only be set through the constructor, while the path
        /// arrays are filled by object initializers.
        /// </summary>
        private class Item
        {
            public Item(IncludeType type)
            {
                this.Type = type;
            }

            public IncludeType Type { get; private set; }
            public string[] DesignPaths { get; set; }
            public string[] RuntimePaths { get; set; }
        }
    }

    /// <summary>
    /// The parameterless constructor leaves both flags false and Type at the enum's default value;
    /// the other constructor sets all three values at once.
    /// </summary>
    public class ClientIncludeItem
    {
        public ClientIncludeItem()
        {

        }
        public ClientIncludeItem(IncludeType type, bool includeDesign = false, bool includeRuntime = false)
        {
            this.Type = type;
            IncludeDesignTime = includeDesign;
            IncludeRuntime = includeRuntime;
        }

        public IncludeType Type { get; set; }
        public bool IncludeDesignTime { get; set; }
        public bool IncludeRuntime { get; set; }
    }
}
