/*
 * Names the two kinds of in-progress window: compile and deploy.
 */
using System;

namespace SourceCode.MelneLin.Environment.Forms
{
    public enum MelneLinInProgressWindow
    {
        Compile,
        Deploy
    }
}
