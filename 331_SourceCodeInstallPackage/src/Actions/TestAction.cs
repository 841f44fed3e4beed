namespace SourceCode.Install.Package.Actions
{
    using System.Collections.Generic;
    using SourceCode.Install.Package.Targets;

    /// <summary>
    /// This class is used to test the install package framework.
    /// </summary>
    public class TestAction : ActionBase, IUninstallAble
    {
        public bool Executed { get; set; }

        public bool Uninstalled { get; set; }

        /// <summary>
        /// If this value is true, <see cref="Execute(Target)"/> will return false.
        /// </summary>
        public bool AlwaysFail;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestAction" /> class.
        /// </summary>
        public TestAction()
        {
        }

        /// <summary>
        /// Gives a unique name, makes the target the only one and binds the target back to this
        /// action.
        /// </summary>
        public TestAction(Target target)
        {
            Name = System.Guid.NewGuid().ToString();
            Targets = new List<Target> { target };
            target.Action = this;
        }

        public override bool Execute(Target target)
        {
            // Set even on a forced failure, so tests can tell that the call happened.
            Executed = true;
            ProgressCounter.EntryProgress("Starting");
            if (AlwaysFail)
                return false;

            ProgressCounter.EntryProgress("Almost done");

            // Always true at this point.
            return Executed;
        }

        public bool Uninstall(Target target)
        {
            // Set even on a forced failure, so tests can tell that the call happened.
            Uninstalled = true;
            ProgressCounter.EntryProgress("Starting");
            if (AlwaysFail)
                return false;

            ProgressCounter.EntryProgress("Almost done");

            return Uninstalled;
        }
    }
}
