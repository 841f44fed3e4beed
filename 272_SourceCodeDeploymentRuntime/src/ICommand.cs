/*
 * Describes one command by its System.Data command type, its text and its parameter values.
 */
using System;
using System.Data;

namespace SourceCode.Deployment.Runtime
{
    public interface ICommand
    {
        CommandType CommandType { get; set; }

        String CommandText { get; set; }

        object[] Parameters { get; set; }
    }
}
