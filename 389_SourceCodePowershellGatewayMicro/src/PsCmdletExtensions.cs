/*
 * Extension methods through which a PowerShell cmdlet reports exceptions. HandleError unwraps an
 * AggregateException to its innermost base exception, hands exceptions to WriteError, and rethrows
 * when asked. WriteError prints only when -Verbose was bound.
 */
using System;
using System.Collections;
using System.Management.Automation;

namespace SourceCode.Powershell.GatewayMicro
{
    public static class PsCmdletExtensions
    {
        public static void WriteError(this PSCmdlet commandlet, Exception exception)
        {
            // If -Verbose was not passed, nothing is written at all.
            if (commandlet.MyInvocation.BoundParameters.ContainsKey("Verbose"))
            {
                Console.ForegroundColor = ConsoleColor.Red;
                commandlet.WriteObject(exception);
                // Each value in the exception's Data dictionary is written as its own object,
                // after the exception.
                foreach (DictionaryEntry item in exception.Data)
                {
                    commandlet.WriteObject(item.Value);
                }

                Console.ForegroundColor = ConsoleColor.White;
            }
        }

        public static void HandleError(this PSCmdlet commandlet, Exception exception, bool rethrow)
        {
            var aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                // Flatten merges nested aggregates, and GetBaseException then finds the innermost
                // cause.
                var baseException = aggregateException.Flatten().GetBaseException();
                WriteError(commandlet, baseException);
                if (rethrow)
                    throw baseException;
            }

            // With rethrow false the method keeps going, so for an aggregate the base exception is
            // written first and then the aggregate itself.
            WriteError(commandlet, exception);

            if (rethrow)
                throw exception;
        }
    }
}
