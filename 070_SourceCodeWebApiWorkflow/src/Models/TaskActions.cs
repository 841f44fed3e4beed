/*
 * Defines TaskActions as a combinable flag set, and TaskState as single-valued states.
 */
using System;

namespace SourceCode.Web.Api.Workflow.Models {

    /// <summary>
    /// Each value is a distinct power of two, so actions combine with bitwise OR. For example,
    /// Share | Sleep is 34, and None (0) means no action.
    /// </summary>
    [Flags]
    public enum TaskActions {

        None                = 0,
        Redirect            = 1,
        Share               = 2,
        Unshare             = 4,
        Allocate            = 8,
        Wake                = 16,
        Sleep               = 32,
        CustomActions       = 64,
        InstanceDataFields  = 128,
        InstanceXmlFields   = 256,
        ActivityDataFields  = 512,
        ActivityXmlFields   = 1024,
        Attachment          = 2048,
        Comment             = 4096,
        ItemReferences      = 8192
    }

    /// <summary>
    /// There is no Flags attribute here, so each value stands alone. All is the zero default.
    /// </summary>
    public enum TaskState {

        All                  = 0,
        Allocated            = 1,
        Sleeping             = 2,
        AllocatedAndShared   = 4

    }

}
