/*
 * Declares two public enums for the deployment cmdlets: ResolveAction, with four choices, and
 * MessageType, where each message level comes in a plain form and a line form.
 */
using System.Security.Principal;
using System.Management.Automation;
using SourceCode.Deployment.Management;
using SourceCode.Deployment.PowerShell.Properties;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.ComponentModel;
using System.Security.Cryptography;

namespace SourceCode.Deployment.PowerShell
{
    public enum ResolveAction { Default, Deploy, UseExisting, Exclude }

    public enum MessageType { Information, InformationLine, Verbose, VerboseLine, Warning, WarningLine, Error, ErrorLine }
}
