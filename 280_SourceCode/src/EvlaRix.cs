/*
 * Serves client requests for a workflow server as a single static class. AnalyzePacket is the
 * entry for each received packet: it switches on the connection's header and handles setup and
 * sign-on itself, or passes command packets to Marshal and MarshalCluster. Those two read a method
 * name from the payload and call the matching public static handler of this class by reflection.
 * Each handler reads its arguments from the ArchiveX in the order the client wrote them, often
 * gated on the client's protocol version. It then checks rights, works through K2Sql, the lock
 * sessions and the cluster, and answers with Send, Send(archive) or SendError. Init must run
 * first, because Marshal looks handlers up through m_Type and several handlers use the injected
 * data service and server context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IdentityModel.Tokens;
using SourceCode.KO;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Threading;
using SourceCode.Workflow.Logger;
using SourceCode.Workflow.OutOfOffice;
using SourceCode.Workflow.Runtime;

internal partial class EvlaRix
{
    /// <summary>
    /// The type that Marshal and MarshalCluster search for handler methods by name. Init sets it,
    /// and until then any reflective dispatch fails on a null reference.
    /// </summary>
    public static Type m_Type = null;
    /// <summary>
    /// Data service passed to Init and used by the run-as, threshold, view and server-id calls that
    /// go through the interface instead of the static K2Sql class.
    /// </summary>
    public static IDataService K2SQLNewInt = null;
    /// <summary>
    /// Service marshalling context stored by Init next to the server context.
    /// </summary>
    public static IServiceMarshalling m_svcContext = null;
    /// <summary>
    /// Server marshalling context. It supplies the default server session and SessionMarshal, which
    /// the category calls in RemoveProcessCategoryData and Export go through.
    /// </summary>
    public static IServerMarshaling m_svrContext = null;

    #region STATIC Functions
    /// <summary>
    /// Removes the category entry of a deleted process definition by calling DeleteObjectCategory
    /// on the category server under the default server session. The three arguments are positional:
    /// a fixed 1, the process full name, and the object kind "Workflow", the same kind Export uses
    /// when it creates the entries.
    /// </summary>
    private static void RemoveProcessCategoryData(string processFullName)
    {
        string sessionId = m_svrContext.GetSecurityManagerContext().GetDefaultServerSession();

        object[] args = new object[]
        {
            1,
            processFullName,
            "Workflow"
        };

        m_svrContext.SessionMarshal("SourceCode.Categories.Runtime.CategoryServer", "DeleteObjectCategory", args, sessionId);
    }

    /// <summary>
    /// Turns a serialized claim store into a ClaimsIdentity. Null or empty XML, or a store that
    /// deserializes to null, gives null. Each stored claim keeps its type, value, value type,
    /// issuer and original issuer, and the store supplies the authentication, name and role claim
    /// types. A bootstrap context XML, if present, becomes the identity's BootstrapContext: either
    /// the plain text of a Value child or a CustomBootstrapContext built from every child element.
    /// </summary>
    private static System.Security.Claims.ClaimsIdentity GetNewClaimsIdentity(string claimXml)
    {
        if (string.IsNullOrEmpty(claimXml))
        {
            return null;
        }

        SourceCode.Workflow.Client.ClaimInfoStore cs;
        // The reader refuses DTDs, has no resolver and caps entity expansion at 1024 characters,
        // so the claim XML cannot pull in external content or inflate through entities. Comments
        // and processing instructions are skipped before the XmlSerializer sees the stream.
        using (XmlReader r = XmlReader.Create(new StringReader(claimXml), new XmlReaderSettings() { IgnoreComments = true, IgnoreProcessingInstructions = true, MaxCharactersFromEntities = 1024, DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SourceCode.Workflow.Client.ClaimInfoStore));
            cs = (SourceCode.Workflow.Client.ClaimInfoStore)serializer.Deserialize(r);
        }
        if (cs == null)
        {
            return null;
        }

        List<Claim> claimList = new List<Claim>();
        // A missing or empty claim list still yields an identity, with no claims but with the
        // store's authentication and claim-type settings.
        if (cs.ClaimsList != null && cs.ClaimsList.Count > 0)
        {
            foreach (SourceCode.Workflow.Client.IndivClaim item in cs.ClaimsList)
            {
                Claim c = new Claim(item.Type, item.Value, item.ValueType, item.Issuer, item.OriginalIssuer);
                claimList.Add(c);
            }
        }

        ClaimsIdentity result = new ClaimsIdentity(claimList, cs.AuthenticationType, cs.NameType, cs.RoleType);
        if (!string.IsNullOrEmpty(cs.BootstrapContextXml))
        {
            // The bootstrap XML is read with the same restricted settings as the claim store.
            using (XmlReader r = XmlReader.Create(new StringReader(cs.BootstrapContextXml), new XmlReaderSettings() { IgnoreComments = true, IgnoreProcessingInstructions = true, MaxCharactersFromEntities = 1024, DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                XElement bx = XElement.Load(r);
                SerializationInfo si = new SerializationInfo(typeof(BootstrapContext), new FormatterConverter());
                // Shape decides the result. For example, a root holding <Value>abc</Value> sets
                // BootstrapContext to the string "abc" and skips the SerializationInfo. Any other
                // root has each child element added to the SerializationInfo under its local name,
                // and that info is then passed to the CustomBootstrapContext constructor.
                if (bx.Element("Value") != null)
                {
                    result.BootstrapContext = bx.Element("Value").Value;
                }
                else
                {
                    foreach (XElement element in bx.Elements())
                    {
                        // SerializationInfo.AddValue throws on a repeated name, so two child
                        // elements with the same local name make the whole call fail.
                        si.AddValue(element.Name.LocalName, element.Value);
                    }
                    StreamingContext context = new StreamingContext();
                    CustomBootstrapContext bc = new CustomBootstrapContext(si, context);
                    if (bc != null)
                    {
                        result.BootstrapContext = bc;
                    }
                }
            }
        }
        return result;
    }
    #endregion
    #region API methods
    /// <summary>
    /// Wires the class to its host and must run before any packet is dispatched. It resolves this
    /// class's Type for reflective lookups and stores the data service and both marshalling
    /// contexts in the static fields that the handlers share.
    /// </summary>
    public static void Init(IDataService newK2SQLNewInt, IServiceMarshalling svcContext, IServerMarshaling svrContext)
    {
        // Type.GetType with a bare name searches the calling assembly, which works here because
        // the class is declared in the global namespace. A namespace or a rename would leave
        // m_Type null and break Marshal and MarshalCluster.
        m_Type = Type.GetType("EvlaRix");

        K2SQLNewInt = newK2SQLNewInt;

        m_svcContext = svcContext;
        m_svrContext = svrContext;
    }

    /// <summary>
    /// Entry point for one received packet, typed as object so it can be a thread-pool callback;
    /// the argument must be a ClientConnection. It switches on the header stored in m_Target. Any
    /// exception from the branches or the handlers they reach ends in the catch below, which turns
    /// it into an error reply on the same connection, so this method itself does not throw to the
    /// caller.
    /// </summary>
    public static void AnalyzePacket(object o)
    {
        ClientConnection ocon;
        ArchiveX arRes;
        ArchiveX arMy, arMyClust;
        string[] vw;
        string[] fw = null;
        arMy = null;
        vw = null;
        arMyClust = null;
        arRes = null;
        int iOutTempCast;
        sbyte iOutTemp;
        Exception ex = null;

        ocon = (ClientConnection)o;

        try
        {
            // While the server reports itself uninitialized, every packet is rejected through the
            // logger before the header is looked at.
            if (K2Server.m_bInitialized == false)
            {
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.AnalyzePacket", 28014);
            }

            // The connection's target field carries the packet kind, and the cast assumes it
            // always holds a SocketHeader value. A header that matches none of the cases falls
            // through the switch without any reply.
            SocketHeader k2header = (SocketHeader)ocon.m_Target;

            switch (k2header)
            {
                // Connect only signs on through the native user manager. When that is off, the
                // client gets the "NoWinAuth" resource text as an error.
                case SocketHeader.Connect:
                    {
                        if (K2Server.m_NativeUserManager)
                        {
                            AuthNative(ocon);
                        }
                        else
                        {
                            ocon.SendError(Global.m_RM.GetString("NoWinAuth"));
                        }

                        break;
                    }

                // A plain command names a handler method of this class and is dispatched by
                // reflection in Marshal.
                case SocketHeader.Command:
                    {
                        Marshal(o);
                        break;
                    }

                // The raw receive buffer goes to kmsvr.Main.Marshal under the connection user's
                // FQN, and the bytes returned are wrapped in an archive and sent back. The finally
                // block disposes that archive whether or not Send succeeds.
                case SocketHeader.CommandReturn32:
                    {
                        arMyClust = null;
                        try
                        {
                            // A connection that has not completed sign-on is rejected here with
                            // log message 24122, naming the user FQN the connection currently
                            // holds.
                            if (ocon.m_AuthState != AuthState.Ok)
                            {
                                vw = new string[1];
                                vw[0] = ocon.m_User.FQN;
                                K2Server.GetLogger().ThrowLogMessage("EvlaRix.AnalyzePacket", 24122, vw);
                            }

                            // The connection version is passed on as a char, so a setup-time
                            // version of 28 arrives as the char with code 28.
                            arMyClust = new ArchiveX(kmsvr.Main.Marshal(ocon.m_User.FQN, ocon.m_RecvBuf, 0, (char)ocon.m_Version));
                            ocon.Send(arMyClust);
                        }
                        finally
                        {
                            if (arMyClust != null)
                            {
                                arMyClust.Dispose();
                                arMyClust = null;
                            }
                        }

                        break;
                    }

                // A sync command is rejected the same way when the connection is not signed on.
                // The payload then goes to kmsvr.Main.Marshal, whose result is ignored, and after
                // that through Marshal as an ordinary command, so the same buffer is processed
                // twice.
                case SocketHeader.CommandSync:
                    {
                        if (ocon.m_AuthState != AuthState.Ok)
                        {
                            fw = new string[1];
                            fw[0] = ocon.m_User.FQN;
                            K2Server.GetLogger().ThrowLogMessage("EvlaRix.AnalyzePacket", 24122, fw);
                        }

                        kmsvr.Main.Marshal(ocon.m_User.FQN, ocon.m_RecvBuf, 0, (char)ocon.m_Version);
                        Marshal(o);
                        break;
                    }

                // Setup agrees a protocol version with the client. A non-empty buffer carries the
                // client's version and gets back the agreed version, the server name and two
                // flags. An empty buffer marks a client with no version, which is pinned to 0 and
                // gets an empty reply.
                case SocketHeader.Setup:
                    {
                        if (ocon.m_RecvBuf.Length > 0)
                        {
                            arMy = null;

                            try
                            {
                                arRes = new ArchiveX(ocon.m_RecvBuf);

                                // The client version comes from the archive header when that is
                                // positive, otherwise from the first char of the payload, which
                                // covers clients that send the version in the body instead of the
                                // header.
                                if (arRes.Version > 0)
                                {
                                    iOutTempCast = arRes.Version;
                                }
                                else
                                {
                                    iOutTempCast = arRes.GetChar();
                                }

                                iOutTemp = (sbyte)iOutTempCast;

                                // Clamps the client version to at most 50. For example, a client
                                // sending 60 is set to 50, and one sending 12 stays at 12. Every
                                // later handler reads ocon.m_Version to choose old or new wire
                                // formats, so this value rules the whole session.
                                int intermVar;

                                // check if the client sends a version that is higher than we support
                                if (50 < iOutTemp)
                                {
                                    intermVar = 50;
                                }
                                else
                                {
                                    intermVar = iOutTemp;
                                }

                                ocon.m_Version = (sbyte)intermVar;

                                // The reply repeats the agreed version both as the archive version
                                // and as a char, then adds the server name and the fallback and
                                // domain flags in that order, which the client must read in the
                                // same order.
                                arMy = new ArchiveX();
                                arMy.AddVersion(ocon.m_Version);
                                arMy.AddChar((char)ocon.m_Version);
                                arMy.AddString(K2Server.m_ServerName);

                                arMy.AddBool(K2Server.IsFallbackEnabled);
                                arMy.AddBool(K2Server.IsPartOfDomain);

                                // Update is called after the last Add and before the archive is
                                // sent; every reply built in this class follows that order.
                                arMy.Update();

                                int ei;

                                // The reply goes out with byte 7 when the native user manager is
                                // off and 5 when it is on. The empty-buffer branch below picks its
                                // byte by the same rule.
                                if (K2Server.m_NativeUserManager == false)
                                {
                                    ei = 7;
                                }
                                else
                                {
                                    ei = 5;
                                }

                                ocon.Send(arMy, (sbyte)ei);
                            }
                            finally
                            {
                                if (arRes != null)
                                {
                                    arRes.Dispose();
                                    arRes = null;
                                }

                                if (arMy != null)
                                {
                                    arMy.Dispose();
                                    arMy = null;
                                }
                            }
                        }
                        else
                        {
                            ocon.m_Version = 0;
                            int ev;

                            if (K2Server.m_NativeUserManager == false)
                            {
                                ev = 7;
                            }
                            else
                            {
                                ev = 5;
                            }

                            // Clients with no version get an empty payload but the same 7-or-5
                            // byte as versioned clients.
                            ocon.Send(new byte[0], (sbyte)ev);
                        }

                        break;
                    }

                // Cluster commands wrap a handler name and its arguments in an inner archive and
                // may switch the connection user; MarshalCluster unpacks them.
                case SocketHeader.CommandCluster:
                    {
                        MarshalCluster(o);
                        break;
                    }

                case SocketHeader.Clear:
                    {
                        // close the existing connection and create a new one
                        ocon.Reset();
                        // Reset clears the connection state, and the empty Send that follows
                        // confirms the reset to the client.
                        ocon.Send();
                        break;
                    }
            }
        }
        catch (Exception theException)
        {
            // The error reply uses Module1.GetErrorMessage, so handlers that let exceptions
            // escape, including the inner exception that Marshal rethrows, still answer the
            // client.
            ex = theException;
            ocon.SendError(Module1.GetErrorMessage(ex));
        }
    }

    /// <summary>
    /// Dispatches a command packet. The first string in the receive buffer is the handler name, and
    /// a public static method of this class with exactly the parameters (object, ArchiveX) is
    /// invoked with the connection and the same archive, now placed just after the name. A name
    /// with no such method is logged and then ignored, so the client gets no reply at all.
    /// </summary>
    public static void Marshal(object ocon)
    {
        string sOutTempStr;
        ArchiveX arRes;
        ClientConnection ocon0;
        object[] argss;
        Type[] types;
        MethodBase mimi;
        string[] d = null;
        mimi = null;
        argss = null;

        TargetInvocationException phe = null;

        ocon0 = (ClientConnection)ocon;

        // This archive is the handler's argument source, and the finally block disposes it once
        // the handler returns. A handler must not keep it for later use, for example on a worker
        // thread.
        arRes = new ArchiveX(ocon0.m_RecvBuf);
        sOutTempStr = arRes.GetString();

        try
        {
            // Before sign-on only two names are allowed through: AuthConStr and
            // AuthenticateIIdentity, both matched ignoring case. Each returns directly, skipping
            // the logging and the reflective lookup below.
            if (ocon0.m_AuthState != AuthState.Ok)
            {
                if (string.Compare(sOutTempStr, "AuthConStr", true) == 0)
                {
                    AuthConStr(ocon, arRes);
                    return;
                }
                else if (string.Compare(sOutTempStr, "AuthenticateIIdentity", true) == 0)
                {
                    AuthenticateIIdentity(ocon, arRes);
                    return;
                }
                // Only the in-process IPC connection, marked Authenticated, may make the IPC calls before signing on.
                else if (ocon0.m_AuthState != AuthState.Authenticated || (string.Compare(sOutTempStr, "RecvIPCReturn", true) != 0 && string.Compare(sOutTempStr, "RecvIPCSync", true) != 0 && string.Compare(sOutTempStr, "RecvIPCReturnRemove", true) != 0))
                {
                    // Everything else is rejected unless the connection is in the Authenticated
                    // state and the name is one of the three IPC receive calls, as the existing
                    // comment describes; the rejection uses log message 24122 with the user FQN.
                    d = new string[1];
                    d[0] = ocon0.m_User.FQN;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.Marshal", 24122, d);
                }
            }

            string sOutTempStr1 = string.Concat(string.Concat(sOutTempStr, " "), ocon0.m_User.FQN);
            string[] anAND = new string[1];
            anAND[0] = sOutTempStr1;
            K2Server.GetLogger().LogMessage("EvlaRix.Marshal", 28053, anAND);

            // The exact parameter types narrow the lookup to one overload. Of Export(User, string,
            // ArchiveX, bool) and Export(object, ArchiveX), only the second can be reached from
            // here.
            types = new Type[2];

            types[0] = typeof(object);
            types[1] = typeof(ArchiveX);

            mimi = m_Type.GetMethod(sOutTempStr, types);

            if ((mimi != null))
            {
                argss = new object[2];
                argss[0] = ocon;
                argss[1] = arRes;
                // Handlers are static, so the target is null. The connection is passed as object
                // and each handler casts it back itself.
                mimi.Invoke(null, argss);
            }
        }
        catch (TargetInvocationException he)
        {
            // Reflection wraps handler exceptions in TargetInvocationException, and rethrowing the
            // inner one lets AnalyzePacket report the handler's own message to the client.
            phe = he;
            throw phe.InnerException;
        }
        finally
        {
            if (arRes != null)
            {
                arRes.Dispose();
            }
        }
    }

    /// <summary>
    /// Dispatches a command relayed by another cluster node. The outer archive holds the original
    /// user FQN and a byte array, and the byte array is itself an archive whose first string is the
    /// handler name. The handler then reads the rest of its arguments from that inner archive.
    /// </summary>
    public static void MarshalCluster(object ocon)
    {
        ArchiveX sOutTempArchiveX, arRes;
        ClientConnection ocon0;
        object[] argss;
        MethodBase mimi;
        string[] d = null;
        mimi = null;
        string Metho, fqnOut;

        TargetInvocationException phe = null;

        ocon0 = (ClientConnection)ocon;

        // Read order is fixed: user FQN first, then the nested archive bytes, then the method name
        // from inside the nested archive.
        arRes = new ArchiveX(ocon0.m_RecvBuf);
        fqnOut = arRes.GetString();
        sOutTempArchiveX = new ArchiveX(arRes.GetByteArray());
        Metho = sOutTempArchiveX.GetString();

        try
        {
            // Before sign-on only AuthConStr is accepted, and it runs against the inner archive.
            // This path has no exception for the IPC calls that Marshal allows.
            if (ocon0.m_AuthState != AuthState.Ok)
            {
                if (string.Compare(Metho, "AuthConStr", true) == 0)
                {
                    AuthConStr(ocon, sOutTempArchiveX);
                    return;
                }
                else
                {
                    d = new string[1];
                    d[0] = ocon0.m_User.FQN;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.MarshalCluster", 24122, d);
                }
            }

            // A non-empty relayed FQN replaces the connection user, so the handler runs as the
            // user of the node that first received the request. An empty FQN keeps the current
            // connection user.
            if (!string.IsNullOrEmpty(fqnOut))
            {
                ocon0.m_User = new User(fqnOut);
            }

            argss = new object[2];
            argss[0] = ocon;
            argss[1] = sOutTempArchiveX;

            // Lookup is by name alone, without parameter types. Type.GetMethod(string) throws
            // AmbiguousMatchException for a name with more than one public overload, such as
            // Export, GetProcess, SaveRights, SaveServerUsers or RemoveProcessDefinition.
            mimi = m_Type.GetMethod(Metho);

            if ((mimi != null))
            {
                mimi.Invoke(null, argss);
            }
        }
        catch (TargetInvocationException he)
        {
            phe = he;
            throw phe.InnerException;
        }
        finally
        {
            if (arRes != null)
            {
                arRes.Dispose();
            }

            if (sOutTempArchiveX != null)
            {
                sOutTempArchiveX.Dispose();
            }
        }

    }

    /// <summary>
    /// Signs a connection on from a connection string. The string names either "Anonymous", which
    /// requires the server's anonymous flag, or credentials for a security label's authentication
    /// provider, or an external login. On success the connection state becomes Ok, the user is
    /// saved into the reply and the sign-on is logged. On failure the client gets the error and the
    /// state is left as it was.
    /// </summary>
    public static void AuthConStr(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        string sTemp;
        ArchiveX arOutMy;
        SCConnectionStringBuilder scBuild;
        SourceCode.Workflow.Client.ConnectionSetup con;
        IAuthenticationProvider authProvider;
        string securityLabelName;
        FQName fqn;
        bool extAuthentication;
        Exception ex;
        string sOutTempStr = null;
        con = null;
        sTemp = null;
        authProvider = null;
        fqn = null;
        scBuild = null;
        ex = null;

        ocon0 = (ClientConnection)ocon;

        arOutMy = null;

        try
        {
            // The single string argument is the whole connection string, named securityLabelName
            // here. An empty string is rejected with message 28015.
            securityLabelName = ar.GetString();

            if ((string.IsNullOrEmpty(securityLabelName)))
            {
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.AuthConStr", 28015, null);
            }

            // "Anonymous" is compared ignoring case, and SaveAnonymous controls whether it is
            // accepted.
            if (String.Compare(securityLabelName, "Anonymous", true) == 0)
            {
                if ((K2Server.m_Anonymous == false))
                {
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.AuthConStr", 28016, null);
                }

                // The anonymous user is created by name only and loads its rights at once, without
                // going through CreateUser.
                ocon0.m_User = new User("Anonymous");
                ocon0.m_User.GetAllRights();
            }
            else
            {
                sTemp = null;
                // ConnectionSetup parses the string into key/value parameters, which the checks
                // below read by key.
                con = new SourceCode.Workflow.Client.ConnectionSetup();
                con.ConnectionString = securityLabelName;
                authProvider = null;
                extAuthentication = false;

                // Internal authentication is used only when neither the old auth key parameter nor
                // the Authenticate parameter equals the external marker, compared ignoring case.
                // The label comes from the SecurityLabelName parameter, or the server default
                // label when that parameter is missing or empty.
                if (string.Compare(con.ConnectionParameters[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.OldAuthKey], SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.OldAuthExt, true) != 0 && string.Compare(con.ConnectionParameters[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Authenticate], SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.OldAuthExt, true) != 0)
                {
                    extAuthentication = false;
                    sTemp = con.ConnectionParameters[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.SecurityLabelName];

                    if ((string.IsNullOrEmpty(sTemp)))
                    {
                        sTemp = K2Server.m_SecurityManager.GetDefaultSecurityLabel();
                    }
                }
                else
                {
                    // Either key set to the external marker routes the sign-on to the configured
                    // external label.
                    sTemp = K2Server.m_ExternalSecurityLabelName;
                    extAuthentication = true;
                }

                // No registered provider for the chosen label ends the sign-on with an error
                // naming the label in quotes.
                authProvider = K2Server.m_SecurityManager.GetAuthenticationProviderContext(sTemp);
                if (authProvider == null)
                {
                    throw new Exception("Provider not found for Label :" + "\"" + sTemp + "\"");
                }

                fqn = null;

                // External sign-on gives the whole connection string to the provider's Login, and
                // the name it returns becomes the user part of the FQN. Internal sign-on checks
                // UserID, Password and AuthData from the parsed string and uses UserID as given.
                if ((extAuthentication))
                {
                    fqn = new FQName(sTemp, authProvider.Login(securityLabelName));
                }
                else
                {
                    scBuild = new SCConnectionStringBuilder(con.ConnectionString);
                    if ((authProvider.AuthenticateUser(scBuild.UserID, scBuild.Password, scBuild.AuthData) == false))
                    {
                        throw new Exception("Authentication failed for user " + scBuild.UserID);
                    }

                    fqn = new FQName(sTemp, scBuild.UserID);
                }

                authProvider = null;
                // The FQN joins label and user name, for example label "K2" and user "jdoe" would
                // give an FQN such as "K2:jdoe"; CreateUser then loads that user's data.
                sOutTempStr = fqn.FQN;
                ocon0.m_User = CreateUser(sOutTempStr);
            }

            // Only this line marks the connection as signed on, so any failure above leaves
            // Marshal rejecting further commands.
            ocon0.m_AuthState = AuthState.Ok;

            string[] anAND = new string[1];
            anAND[0] = ocon0.m_User.FQN;
            K2Server.GetLogger().LogMessage("EvlaRix.AuthConStr", 28054, anAND);

            // The reply carries the connection version and the saved user, which the client reads
            // to learn its resolved identity.
            arOutMy = new ArchiveX();
            arOutMy.AddVersion(ocon0.m_Version);
            ocon0.m_User.Save(arOutMy);
            arOutMy.Update();

            ocon0.Send(arOutMy);
        }
        catch (Exception theException)
        {
            ex = theException;
            ocon0.SendError(Module1.GetErrorMessage(ex));
            K2Server.RaiseException("EvlaRix.AuthConStr", ex);
        }
        finally
        {
            if (arOutMy != null)
            {
                arOutMy.Dispose();
            }
        }
    }

    /// <summary>
    /// Deploys process definitions together with their .NET assemblies. The caller must have export
    /// rights unless verified is true. The archive holds, after an optional type string, a repeated
    /// sequence of name, date and assembly bytes up to its end. After K2Sql.Export stores the
    /// processes, each process set marked for a category gets a category entry, and the destination
    /// queues are checked. Errors are logged and rethrown.
    /// </summary>
    public static void Export(User user, string xml, ArchiveX ar, bool verified)
    {
        ExportAssembly netAssembly;
        int intCounter;
        string[] d;
        List<K2Sql.ProcSetInfo> procSets;
        Hashtable assemblies;
        Exception e = null;

        netAssembly = null;
        d = null;
        try
        {
            string xmlType = "unknown";
            // Archives of version 24 or later start with an XML type string. It is read only so
            // that the assembly entries after it line up.
            if (ar.Version >= 24)
            {
                xmlType = ar.GetString();
            }

            // verified=true skips the rights check; Export(object, ArchiveX) passes true only
            // after it has checked the rights itself.
            if (verified == false && VerifyExportUser(user) == false)
            {
                d = new string[1];
                d[0] = user.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.Export", 24406, d);
            }
            else
            {
                string xml1 = xml;

                // The loop reads entries until Position reaches Size, so an archive with nothing
                // after the type string deploys with an empty assembly table.
                assemblies = new Hashtable();
                while (ar.Position < ar.Size)
                {
                    netAssembly = new ExportAssembly();
                    netAssembly.m_Name = ar.GetString();
                    DateTime tmpDateTime = ar.GetDateTime();
                    netAssembly.m_Date = tmpDateTime;
                    netAssembly.m_Assembly = ar.GetByteArray();
                    // Assemblies are keyed by upper-cased name, so "lib.dll" and "LIB.DLL"
                    // collide, and Hashtable.Add throws on the second, failing the whole export.
                    assemblies.Add(netAssembly.m_Name.ToUpper(), netAssembly);
                }

                // Export process
                procSets = K2Sql.Export(user.FQN, xml1, assemblies);

                // Export categories
                var sessionID = m_svrContext.GetSecurityManagerContext().GetDefaultServerSession();
                // The five category arguments are positional. Slot 1 is the object kind "Workflow"
                // and slot 4 is true for every call, while slots 0, 2 and 3 are refilled per
                // process set. The array is reused, so SessionMarshal must not keep it between
                // calls.
                object[] oArgs = new object[5];
                oArgs[1] = "Workflow";
                oArgs[4] = true;

                // Only process sets with DeployToCategory set get a CreateObjectCategory call; the
                // others are deployed without a category.
                for (intCounter = 0; intCounter < procSets.Count; intCounter++)
                {
                    K2Sql.ProcSetInfo procSetInfo = procSets[intCounter];
                    if (procSetInfo.DeployToCategory == true)
                    {
                        oArgs[0] = procSetInfo.ProcSetFullName;
                        oArgs[2] = procSetInfo.Name;
                        oArgs[3] = procSetInfo.Category;

                        m_svrContext.SessionMarshal("SourceCode.Categories.Runtime.CategoryServer", "CreateObjectCategory", oArgs, sessionID);
                    }
                }

                // Deployment may change destination queues, so they are checked once after all
                // processes and categories are written.
                K2DestQueue.Check(DateTime.Now);
            }
        }
        catch (Exception e1)
        {
            e = e1;
            K2Server.RaiseException("EvlaRix.Export", e);
            throw;
        }
    }

    /// <summary>
    /// Client-facing export. It checks the connection user's export rights, reads the definition
    /// XML as the first string and hands the rest of the archive to the overload above with
    /// verified=true.
    /// </summary>
    public static void Export(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            if(VerifyExportUser(ocon0.m_User) == false)
            {
                string[] anAND = new string[1];
                anAND[0] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.Export", 24406, anAND);
            }

            // The XML string is read first, so the inner overload's version check and assembly
            // loop see the archive from the type string onwards.
            Export(ocon0.m_User, ar.GetString(), ar, true);
            ocon0.Send();
        }
        catch (Exception exception1)
        {
            var ex = exception1;
            ocon0.SendError(Module1.GetErrorMessage(ex));
            K2Server.RaiseException("EvlaRix.Export", ex);
        }
    }

    /// <summary>
    /// Restart hook: each process instance that K2Sql reports as running is queued separately on
    /// the worker pool, where RunProcess loads and resumes it. The argument is unused; the
    /// signature fits a WaitCallback.
    /// </summary>
    public static void LoadRunningProcesses(object o)
    {
        K2Server.GetLogger().LogMessage("EvlaRix.LoadRunningProcesses", 27123);

        List<int> runningProcInsts = K2Sql.GetRunningProcInsts();

        int i;

        for (i = 0; i < runningProcInsts.Count; i++)
        {
            K2Server.m_WorkerThreadPool.QueueUserWorkItem(new WaitCallback(RunProcess), (object)runningProcInsts[i]);
        }
    }

    /// <summary>
    /// Returns one process set that the connection user may see with the given rights. The reply is
    /// a bool that says whether it was found, followed by the process data when true.
    /// </summary>
    public static void GetProcess(object ocon, ArchiveX ar)
    {
        ArchiveX outCon;
        SourceCode.Workflow.Client.Process p;
        ClientConnection ocon0 = (ClientConnection)ocon;

        outCon = null;

        try
        {
            string name = ar.GetString();
            // The rights filter is read as an Int16 and cast to the ProcRights flags, so a client
            // can ask for several rights in one call.
            ProcRights flags = (ProcRights)ar.GetInt16();
            p = K2Sql.GetProcSet(ocon0.m_User.m_IdentityId, name, flags);
            outCon = new ArchiveX();
            // A missing or forbidden process set is not an error: the client gets false and
            // nothing after it.
            bool exists = p != null;
            outCon.AddBool((exists));
            if (exists)
            {
                p.Save(outCon);
            }
            
            outCon.Update();
            ocon0.Send(outCon);
        }
        catch (Exception exception1)
        {
            var ex = exception1;
            ocon0.SendError(Module1.GetErrorMessage(ex));
            K2Server.RaiseException("EvlaRix.GetProcess", ex);

            string[] anAND = new string[1];
            anAND[0] = Module1.GetErrorMessage(ex);
            K2Server.GetLogger().LogMessage("EvlaRix.GetProcess", 1, anAND);
        }
        finally
        {
            if (outCon != null)
            {
                outCon.Dispose();
            }
        }
    }

    /// <summary>
    /// Resolves a process by name and version through K2Sql.GetProcID, then loads it by that id.
    /// throwOnError is passed through, so with false a missing name gives whatever id K2Sql returns
    /// in that case.
    /// </summary>
    public static Process GetProcess(string procname, int version, bool throwOnError)
    {
        int id = K2Sql.GetProcID(procname, version, throwOnError);
        return K2Sql.GetProcess(id);
    }

    /// <summary>
    /// Builds a User for an FQN and loads its stored data before returning it; sign-on and
    /// impersonation use this so the connection user is fully populated.
    /// </summary>
    public static User CreateUser(string name)
    {
        User user = new User(name);
        user.Load();
        return user;
    }

    /// <summary>
    /// Resumes one process instance on a worker thread; the argument is the boxed instance id.
    /// K2Sql.LoadProcInst returns a lock session whose ServerId routes the work: below 0 nothing is
    /// done, above 0 the work is forwarded to that server, and 0 means this server holds the lock
    /// and runs the instance.
    /// </summary>
    public static void RunProcess(object obj)
    {
        int procInstID = (int)obj;
        ProcInstLockSession lockSession = null;

        try
        {
            // Both the routing decision and the lock come from this one call; every later step
            // works through the session it returns.
            lockSession = K2Sql.LoadProcInst(procInstID);

            if (lockSession.ServerId < 0)
            {
                // using disposes the session object captured at entry even though the variable is
                // set to null inside, and the null keeps the catch block from unlocking it a
                // second time. The same pattern appears wherever a session is given up.
                using (lockSession)
                {
                    lockSession = null;
                }
                return;
            }

            if (lockSession.ServerId > 0)
            {
                // forward message
                ArchiveX arLock = new ArchiveX();
                // The forwarded message is an ExecuteQueueItem cluster message in archive version
                // 13 that carries only the instance id, so the other server reloads the instance
                // itself.
                arLock.AddVersion((sbyte)13);
                arLock.AddInt32((int)ClusterMsg.ExecuteQueueItem);
                arLock.AddInt32(procInstID);
                arLock.Update();
                K2Cluster.ForwardDBMessage(lockSession.ServerId, arLock);
                using (lockSession)
                {
                    lockSession = null;
                }
                return;
            }

            // ServerId 0 means the locked item is the loaded instance.
            ProcessInstance procInst = (ProcessInstance)lockSession.LockedItem;

            // Completed, Deleted, Stopped and status 0 are left alone. Any other status is set to
            // Running and run. Unlike RunLoadedProcess, a Terminated instance is run here.
            if (!(procInst.Status == ProcInstStatus.Completed ||
                procInst.Status == ProcInstStatus.Deleted ||
                (int)procInst.Status == 0 ||
                procInst.Status == ProcInstStatus.Stopped))
            {
                procInst.SetStatus(ProcInstStatus.Running);
                procInst.Run();
            }

            // The normal path unlocks with false, and the catch below unlocks with true when an
            // exception occurs.
            if (lockSession != null && lockSession.IsLocked)
            {
                lockSession.Unlock(false);
                lockSession = null;
            }
        }
        catch (Exception ex)
        {
            if (lockSession != null && lockSession.IsLocked)
            {
                lockSession.Unlock(true);
            }

            K2Server.RaiseException("EvlaRix.RunProcess", ex);
        }
    }

    /// <summary>
    /// Runs an instance whose lock the caller already holds; the argument is a ProcInstLockSession
    /// handed over through the thread pool. Callers set their own variable to null after queueing,
    /// so this method owns the lock from then on.
    /// </summary>
    public static void RunLoadedProcess(object obj)
    {
        ProcessInstance procInst = null;
        ProcInstLockSession lockSession = (ProcInstLockSession)obj;

        try
        {
            procInst = (ProcessInstance)lockSession.LockedItem;

            // This list also skips Terminated. For a skipped instance the unlock below is not
            // reached, because it sits inside the run branch.
            if (!(procInst.Status == ProcInstStatus.Completed ||
                procInst.Status == ProcInstStatus.Deleted ||
                (int)procInst.Status == 0 ||
                procInst.Status == ProcInstStatus.Stopped ||
                procInst.Status == ProcInstStatus.Terminated))
            {
                procInst.SetStatus(ProcInstStatus.Running);
                procInst.Run();

                // When the run flagged asynchronous work, the async queue is checked at once
                // instead of waiting for its next scheduled pass.
                if (procInst.m_RuntimeData.m_SignalAsync) 
                {
                    K2Async.Check(DateTime.Now);
                }

                if (null != lockSession && lockSession.IsLocked)
                {
                    lockSession.Unlock(false);
                    lockSession = null;
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is reported first, then the lock is released with true.
            K2Server.RaiseException("EvlaRix.RunLoadedProcess", ex);
            if (lockSession != null && lockSession.IsLocked)
            {
                lockSession.Unlock(true);
            }
        }
    }

    /// <summary>
    /// Resumes an instance because an async queue item came due. The item is kept so it is removed
    /// as part of the instance's run, and it is removed directly when the instance can no longer
    /// run.
    /// </summary>
    public static void RunProcessFromAsync(object item)
    {
        ProcessInstance procInst;
        ProcInstLockSession lockSession = null;
        K2AsyncItem aItem = (K2AsyncItem)item;

        try
        {
            // Below 0 the item is dropped without a run. There is no forwarding branch here, so
            // ServerId values above 0 continue to the LockedItem cast.
            lockSession = K2Sql.LoadProcInst(aItem.m_ProcInstID);

            if (lockSession.ServerId < 0)
            {
                using (lockSession)
                {
                    lockSession = null;
                }
                return;
            }

            procInst = (ProcessInstance)lockSession.LockedItem;

            if (!(procInst.Status == ProcInstStatus.Completed ||
                procInst.Status == ProcInstStatus.Deleted ||
                (int)procInst.Status == 0 ||
                procInst.Status == ProcInstStatus.Stopped ||
                procInst.Status == ProcInstStatus.Terminated))
            {

                // The instance is saved before the async item is attached and the run starts.
                procInst.Save();

                // Items in _RemoveAsyncItems are removed by the instance during its run, so the
                // due item goes away together with the work it triggered.
                procInst._RemoveAsyncItems.Add(aItem);

                procInst.SetStatus(ProcInstStatus.Running);
                procInst.Run();
            }
            else
            {
                // A finished or halted instance cannot consume the item, so it is removed here
                // with item id 0 and async type 9.
                K2Async.RemoveItem(procInst.m_ID, 0, (SourceCode.Workflow.Client.AsyncType)9);
            }

            if (null != lockSession && lockSession.IsLocked)
            {
                lockSession.Unlock(false);
                lockSession = null;
            }
        }
        catch (Exception ex)
        {
            if (null != lockSession && lockSession.IsLocked)
            {
                lockSession.Unlock(true);
            }

            K2Server.RaiseException("EvlaRix.RunProcessFromAsync", ex);
        }
    }
    #endregion

    /// <summary>
    /// Builds a new, unsaved client-side process instance from a process definition and sends it
    /// back so the client can fill in fields before calling StartProcessInstance. It checks that
    /// the layer exists and that the caller may start the process, copies metadata and each field
    /// definition, and sets the connection user as originator. Nothing is written to the database.
    /// </summary>
    public static void CreateProcessInstance(object ocon, ArchiveX ar)
    {
        string procName;
        Process proc;
        ArchiveX arOutMy;
        SourceCode.Workflow.Client.DataField fieldMy;
        SourceCode.Workflow.Client.XmlField fieldXmlMy;
        SourceCode.Workflow.Client.ProcessInstance procInst;
        string layerName;
        int version;
        RightsList listGroup;
        RightsList listSimple;
        SourceCode.Workflow.Client.User userMy;
        ClientConnection o;
        User userOut;

        procInst = null;
        // DoChecks runs before the try block, so an offline database gives an exception to the
        // dispatcher instead of an error reply from this method.
        DoChecks();
        o = (ClientConnection)ocon;
        arOutMy = null;

        try
        {
            procName = ar.GetString();
            version = ar.GetInt32();

            layerName = null;
            // Archives of version 10 or later carry a layer name; older ones, and empty names, use
            // "DEFAULT".
            if (ar.Version >= 10)
            {
                layerName = ar.GetString();
            }

            if ((layerName == null) || (layerName.Length == 0))
            {
                layerName = "DEFAULT";
            }

            // GetProcess is called with throwOnError true; the null check below covers a name that
            // resolves to an id with no process.
            proc = GetProcess(procName, version, true);

            if ((proc == null))
            {
                string[] anAND = new string[1];
                anAND[0] = procName;
                K2Server.GetLogger().LogMessage("EvlaRix.CreateProcessInstance", 25223, anAND);

                string[] anAND1 = new string[1];
                anAND1[0] = procName;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.CreateProcessInstance", 25223, anAND1);
            }

            // Layer keys are upper-case, so the layer name is upper-cased for this check, while
            // the instance keeps the name as the client sent it.
            if(proc.m_Layers.ContainsKey(layerName.ToUpper()) == false)
            {
                string[] anAND = new string[1];
                anAND[0] = layerName;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.CreateProcessInstance", 28017, anAND);
            }

            // Start rights are checked in two steps. If the Everyone group holds Admin or Start on
            // the process set, anyone may start. Otherwise the caller's own rights must include
            // Admin or Start, else message 24408 is raised with the user and process names.
            listGroup = K2GroupRights.GetGroupRights("Everyone");
            bool permited = false;

            if((listGroup != null))
            {
                permited = listGroup.HasEveryonePermission(proc.m_ProcSetID, ProcRights.Admin | ProcRights.Start);
            }

            if (permited == false)
            {
                o.m_User.GetAllRights();
                listSimple = o.m_User.m_RightsList;

                if (((listSimple.HasAdminRights(proc.m_ProcSetID)) == false) && ((listSimple.HasStartRights(proc.m_ProcSetID)) == false))
                {
                    string[] anAND = new string[2];
                    anAND[0] = o.m_User.FQN;
                    anAND[1] = procName;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.CreateProcessInstance", 24408, anAND);
                }
            }

            // The client-side ProcessInstance is built with a null owner and filled field by field
            // from the definition.
            procInst = new SourceCode.Workflow.Client.ProcessInstance(null);
            procInst.m_ProcID = proc.m_ID;
            procInst.m_Name = proc.m_Name;
            procInst.m_Description = proc.m_Description;
            procInst.m_MetaData = proc.m_MetaData;
            procInst.m_Priority = proc.m_Priority;
            procInst.m_ExpectedDuration = proc.m_ExpectedDuration;
            procInst.m_Layer = layerName;
            procInst.m_FullName = proc.m_FullName;
            procInst.m_Folder = proc.m_Folder;
            // This archive converts the server User into a client User: the user is saved into it,
            // then Reset and GetVersion move back to just past the header, and the client User
            // loads from there. This archive is then replaced by the reply archive below.
            arOutMy = new ArchiveX();
            arOutMy.AddVersion((sbyte)28);
            userOut = new User(o.m_User.m_FQN);
            userOut.Load();
            userOut.Save(arOutMy);
            arOutMy.Update();
            arOutMy.Reset();
            arOutMy.GetVersion();
            userMy = new SourceCode.Workflow.Client.User();
            userMy.Load(arOutMy);
            procInst.m_Originator = userMy;

            // Each data field definition becomes a client field with the same name, type, metadata
            // and on-demand flag. On-demand fields get no value, so the client must fetch it later
            // with LoadDataFieldOnDemand.
            IEnumerator fieldEnumerator = proc.m_DataFieldDefs.GetEnumerator();
            while (fieldEnumerator.MoveNext())
            {
                SourceCode.KO.DataFieldDefinition o1 = (SourceCode.KO.DataFieldDefinition)fieldEnumerator.Current;
                fieldMy = new SourceCode.Workflow.Client.DataField(procInst);
                fieldMy.m_Name = o1.m_Name;
                fieldMy.m_Type = (SourceCode.Workflow.Client.DataType)o1.m_Type;
                fieldMy.m_MetaData = o1.m_MetaData;
                fieldMy.m_OnDemand = o1.m_OnDemand;

                if (o1.m_OnDemand == false)
                {
                    fieldMy.m_Value = o1.m_Value;
                }

                procInst.DataFields.Add(fieldMy);
            }

            // XML fields are copied the same way, adding schema and XSL; on-demand XML fields also
            // leave their value unset.
            fieldEnumerator = proc.m_XmlFieldDefs.GetEnumerator();
            while (fieldEnumerator.MoveNext())
            {
                SourceCode.KO.XmlFieldDefinition o2 = (SourceCode.KO.XmlFieldDefinition)fieldEnumerator.Current;
                fieldXmlMy = new SourceCode.Workflow.Client.XmlField(procInst);
                fieldXmlMy.m_Name = o2.m_Name;
                fieldXmlMy.m_MetaData = o2.m_MetaData;
                fieldXmlMy.m_Schema = o2.m_Schema;
                fieldXmlMy.m_Xsl = o2.m_Xsl;
                fieldXmlMy.m_OnDemand = o2.m_OnDemand;

                if (o2.m_OnDemand == false)
                {
                    fieldXmlMy.m_Value = o2.Value;
                }

                procInst.XmlFields.Add(fieldXmlMy);
            }

            arOutMy = new ArchiveX();
            arOutMy.AddVersion(o.m_Version);

            // Clients from version 5 use the server format; older ones get the old format.
            if (o.m_Version >= 5)
            {
                procInst.SaveServer(arOutMy);
            }
            else
            {
                procInst.SaveOld(arOutMy);
            }

            arOutMy.Update();

            o.Send(arOutMy);
        }
        catch (Exception e)
        {
            o.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.CreateProcessInstance", e);
        }
        finally
        {
            // The instance is disposed only when its type implements IDisposable, so the pattern
            // check is needed.
            if (procInst != null && procInst is IDisposable procInst1)
            {
                procInst1.Dispose();
            }

            if (null != arOutMy)
            {
                arOutMy.Dispose();
            }
        }
    }

    /// <summary>
    /// Creates, saves and starts a process instance from the client's filled-in template. It checks
    /// start rights, builds a server instance in the chosen layer, copies the client's field
    /// values, comments and attachments, saves it as Running and takes the instance lock. The run
    /// happens on the request thread when sync is set, otherwise on the worker pool. The reply
    /// carries the new id, start date, status, GUID and any debug info, and the logging scope is
    /// stopped in every case.
    /// </summary>
    public static void StartProcessInstance(object ocon, ArchiveX ar)
    {
        ProcessInstance procInst;
        SourceCode.Workflow.Client.ProcessInstance procInstIn;
        string layerName;
        bool sync;
        User user;
        string dataMy;
        SourceCode.Workflow.Client.WorkflowComment comment;
        SourceCode.Workflow.Client.WorkflowAttachment attach;
        WorkflowLoggingScope scope = null;

        RightsList listGroup;
        RightsList listSimple;

        IEnumerator o;
        SourceCode.Workflow.Client.DataField dataMyField;
        SourceCode.Workflow.Client.XmlField dataMyXmlField;
        ProcInstLockSession arProc = null;

        ClientConnection ocon0;
        Process procMy;
        ArchiveX arOutMy;

        comment = null;
        attach = null;
        DoChecks();

        ocon0 = (ClientConnection)ocon;
        arOutMy = null;

        procMy = null;
        procInst = null;
        procInstIn = null;
        sync = false;

        try
        {
            // The sync flag comes first, before the instance data, in the archive.
            sync = ar.GetBool();

            procInstIn = new SourceCode.Workflow.Client.ProcessInstance(null);

            if (ocon0.m_Version >= 5)
            {
                // The instance format follows the version agreed at setup, the same rule
                // CreateProcessInstance used for its reply.
                procInstIn.LoadClient(ar);
            }
            else
            {
                procInstIn.LoadOld(ar);
            }

            procMy = K2Sql.GetProcess(procInstIn.m_ProcID);

            // The logging scope starts before the rights check, so rejected starts are also
            // bracketed by the Stop call in the finally block.
            scope = K2Server.m_WorkflowLogger.ExecuteProcessInstanceStart(procMy.m_ID, procMy.m_FullName, ocon0.m_User.m_FQN);

            // Same two-step start-rights check as CreateProcessInstance: an Everyone grant of
            // Admin or Start, otherwise the caller's own Admin or Start rights.
            listGroup = K2GroupRights.GetGroupRights("Everyone");
            bool permited = false;

            if((listGroup != null))
            {
                permited = listGroup.HasEveryonePermission(procMy.m_ProcSetID, ProcRights.Admin | ProcRights.Start);
            }

            if (permited == false)
            {
                ocon0.m_User.GetAllRights();
                listSimple = ocon0.m_User.m_RightsList;

                if (((listSimple.HasAdminRights(procMy.m_ProcSetID)) == false) && ((listSimple.HasStartRights(procMy.m_ProcSetID)) == false))
                {
                    string[] anAND = new string[2];
                    anAND[0] = ocon0.m_User.FQN;
                    anAND[1] = procMy.Name;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.StartProcessInstance", 24408, anAND);
                }
            }

            procInst = new ProcessInstance(procMy);

            procInst.m_DebugStatus = ProcessDebugStatus.Empty;

            // An empty layer means "DEFAULT". Other names are upper-cased because m_Layers is
            // keyed in upper case; an unknown layer makes the indexer below fail.
            if(String.IsNullOrEmpty(procInstIn.m_Layer))
            {
                layerName = "DEFAULT";
            }
            else
            {
                layerName = procInstIn.m_Layer.ToUpper();
            }

            procInst.m_LayerName = layerName;
            procInst.m_Layer = procMy.m_Layers[layerName];
            procInst.m_ExecutingProcID = procMy.m_ID;

            procInst.SetAuditInfo(ocon0.m_User.FQN, "Start Process");
            procInst.AddProcAudit(Global.m_RM.GetString("ProcStarted"));

            // Under impersonation the instance records the delegation and keeps the real signed-on
            // user as the delegate, while the originator below is the impersonated user.
            if (ocon0.m_Impersonating)
            {
                procInst.m_Delegated = true;
                procInst.m_DelegateUser = ocon0.m_RealUser;
            }

            // LoadFields creates the instance's fields from the definition first, so that the
            // client values below can overwrite them by name; a client field name unknown to the
            // definition fails the start.
            procInst.LoadFields();

            o = procInstIn.DataFields.GetEnumerator();
            while (o.MoveNext())
            {
                dataMyField = (SourceCode.Workflow.Client.DataField)o.Current;
                procInst.DataFields[dataMyField.Name].Value = dataMyField.Value;
            }

            o = procInstIn.XmlFields.GetEnumerator();
            while (o.MoveNext())
            {
                dataMyXmlField = (SourceCode.Workflow.Client.XmlField)o.Current;

                // A null XML value is stored as an empty string.
                if ((dataMyXmlField.Value != null))
                {
                    dataMy = dataMyXmlField.Value;
                }
                else
                {
                    dataMy = string.Empty;
                }

                procInst.XmlFields[dataMyXmlField.Name].Value = dataMy;
            }

            // Marks the fields as loaded so the freshly set values are not replaced by a later
            // load.
            procInst.m_FieldsLoaded = true;

            // Comments and attachments are re-created under the connection user's FQN and display
            // name, whatever author the client supplied.
            o = (procInstIn.Comments.GetEnumerator());
            while ((o.MoveNext()))
            {
                comment = (SourceCode.Workflow.Client.WorkflowComment)o.Current;
                procInst.m_Comments.Add(new SourceCode.KO.WorkflowComment(comment.Message, ocon0.m_User.FQN, ocon0.m_User.DisplayName));
            }

            o = (procInstIn.Attachments.GetEnumerator());
            while ((o.MoveNext()))
            {
                attach = (SourceCode.Workflow.Client.WorkflowAttachment)o.Current;
                procInst.m_Attachments.Add(new SourceCode.KO.WorkflowAttachment(attach.FileName, attach.GetFile(), ocon0.m_User.FQN, ocon0.m_User.DisplayName));
            }

            procInst._Sync = sync;
            procInst.Priority = procInstIn.m_Priority;
            procInst.ExpectedDuration = procInstIn.m_ExpectedDuration;
            procInst.Folio = procInstIn.m_Folio;

            user = ocon0.m_User;
            procInst.m_Originator = user;
            // The originator is loaded before InitStart if the connection user was never loaded.
            if ((user != null && user.m_Loaded == false))
            {
                user.Load();
            }

            procInst.InitStart();

            //set running and save the proc inst.
            procInst.SetStatus(ProcInstStatus.Running);
            // Saving first gives the instance its id, which the lock below and the reply need.
            procInst.Save();

            // The lock is keyed by the new instance id. If it cannot be taken, message 28083 is
            // logged and then raised, and the instance stays saved as Running.
            arProc = (ProcInstLockSession)K2Server.m_ProcInstManager.AcquireLock(new ProcInstLockItemData(procInst.m_ID), procInst);
            
            if(arProc.IsLocked == false)
            {
                string[] anAND = new string[1];
                anAND[0] = procInst.m_ID.ToString();
                K2Server.GetLogger().LogMessage("EvlaRix.StartProcessInstance", 28083, anAND);

                string[] anAND1 = new string[1];
                anAND1[0] = procInst.m_ID.ToString();
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.StartProcessInstance", 28083, anAND1);
            }

            // A sync start runs the instance on this thread and unlocks before the reply, so the
            // reply reflects the status after the run. An async start replies right after
            // queueing.
            if (sync)
            {
                procInst.Run();
                
                arProc.Unlock(false);
            }
            else
            {
                //this must be run on its own thread.
                K2Server.m_WorkerThreadPool.QueueUserWorkItem(new WaitCallback(RunLoadedProcess), arProc);
                // The worker owns the lock from here on, so the local is cleared to keep the catch
                // block from unlocking it.
                arProc = null;
            }

            // Reply layout: version, instance id, start date, status byte and GUID, then debug
            // info only when the debug status is above 0.
            arOutMy = new ArchiveX();
            arOutMy.AddVersion(ocon0.m_Version);
            arOutMy.AddInt32(procInst.m_ID);
            arOutMy.AddDateTime(procInst.m_StartDate);
            arOutMy.AddByte((byte)procInst.m_Status);
            arOutMy.AddGuid(procInst.m_Guid);

            if ((int)procInst.m_DebugStatus > 0)
            {
                procInst.GetDebugInfo(arOutMy);
            }

            arOutMy.Update();

            ocon0.Send(arOutMy);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));

            // On failure the client gets the error, and a lock still held here is released with
            // true.
            if (arProc != null && arProc.IsLocked)
            {
                arProc.Unlock(true);
            }

            K2Server.RaiseException("EvlaRix.StartProcessInstance", e);
        }
        finally
        {
            // Runs even when the start failed, passing 0 as id when no instance was built.
            K2Server.m_WorkflowLogger.ExecuteProcessInstanceStop(scope, procInst != null ? procInst.m_ID : 0);

            if (procInstIn != null && procInstIn is IDisposable procInst1)
            {
                procInst1.Dispose();
            }

            if (null != arOutMy)
                arOutMy.Dispose();
        }
    }

    /// <summary>
    /// Sends the full data of a stored process instance to a caller with admin rights on its
    /// process set. Unlike the start checks, Start rights are not enough here: the Everyone group
    /// or the caller must hold Admin.
    /// </summary>
    public static void OpenProcessInstance(object ocon, ArchiveX ar)
    {
        SourceCode.Workflow.Client.ProcessInstance p;
        ArchiveX a;
        ClientConnection ocon0 = (ClientConnection)ocon;

        a = null;
        try
        {
            RightsList list;
            Process proc;
            int procMyID = ar.GetInt32();
            // A null result is reported as message 26023 with the id and the user.
            p = K2Sql.OpenProcessInstance(procMyID);
            if (p == null)
            {
                string[] s = new string[2];
                int intTest = procMyID;
                s[0] = intTest.ToString();
                s[1] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.OpenProcessInstance", 26023, s);
            }
            // The instance object is locked with Monitor for the rights check and serialization,
            // so other threads that lock the same object cannot change it while it is written out;
            // Exit in the finally block always pairs with Enter.
            Monitor.Enter(p);

            try
            {
                proc = K2Sql.GetProcess(p.m_ProcID);

                // check if this user or everyone has admin rights
                list = K2GroupRights.GetGroupRights("Everyone");
                bool permited = false;

                if((list != null))
                {
                    permited = list.HasEveryonePermission(proc.m_ProcSetID, ProcRights.Admin);
                }

                if (permited == false)
                {
                    ocon0.m_User.GetAllRights();
                    if ((ocon0.m_User.m_RightsList.HasAdminRights(proc.m_ProcSetID) == false))
                    {
                        string[] anAND = new string[1];
                        anAND[0] = ocon0.m_User.FQN;
                        K2Server.GetLogger().ThrowLogMessage("EvlaRix.OpenProcessInstance", 28018, anAND);
                    }
                }

                // Old and server formats are chosen by the connection version, as in the other
                // instance replies.
                a = new ArchiveX();
                a.AddVersion(ocon0.m_Version);

                if (ocon0.m_Version >= 5)
                {
                    p.SaveServer(a);
                }
                else
                {
                    p.SaveOld(a);
                }
            }
            finally
            {
                Monitor.Exit(p);
            }
            a.Update();
            ocon0.Send(a);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.OpenProcessInstance", e);
        }
        finally
        {
            if (a != null)
            {
                a.Dispose();
            }
        }
    }

    /// <summary>
    /// Applies a client's changes to a stored instance: priority, expected duration, folio and
    /// field values. Admin rights are required. The instance is locked through K2Sql.LoadProcInst,
    /// forwarded when another server holds it, and refused when completed, deleted or terminated.
    /// After saving, a Running instance is queued to run again and any other status is unlocked.
    /// </summary>
    public static void UpdateProcessInstance(object ocon, ArchiveX ar)
    {
        ProcInstLockSession serverLock = null;
        ProcessInstance procInst;
        SourceCode.Workflow.Client.ProcessInstance p;
        ClientConnection ocon0;
        IEnumerator o;
        string[] s;
        Exception e;
        SourceCode.Workflow.Client.XmlField dataMyXmlField;
        SourceCode.Workflow.Client.DataField dataMyField;
        string[] anAND;
        bool permited;
        RightsList lGroup;
        Process procMy;

        RightsList rList = null;
        s = null;
        o = null;
        dataMyField = null;
        dataMyXmlField = null;
        e = null;
        ocon0 = (ClientConnection)ocon;
        serverLock = null;

        try
        {
            // The client sends a whole instance; only its id, priority, expected duration, folio
            // and field values are used.
            p = new SourceCode.Workflow.Client.ProcessInstance(null);
            if (ocon0.m_Version >= 5)
            {
                p.LoadClient(ar);
            }
            else
            {
                p.LoadOld(ar);
            }

            procMy = K2Sql.GetProcess(p.m_ProcID);

            lGroup = K2GroupRights.GetGroupRights("Everyone");
            permited = false;

            if((lGroup != null))
            {
                // Update needs Admin, from the Everyone group or the caller, not just Start.
                permited = lGroup.HasEveryonePermission(procMy.m_ProcSetID, ProcRights.Admin);
            }

            if (permited == false)
            {
                ocon0.m_User.GetAllRights();
                rList = ocon0.m_User.m_RightsList;
                if ((rList.HasAdminRights(procMy.m_ProcSetID) == false))
                {
                    s = new string[1];
                    s[0] = ocon0.m_User.FQN;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.UpdateProcessInstance", 28019, s);
                }
            }

            serverLock = K2Sql.LoadProcInst(p.ID);

            // Below 0 the instance cannot be used and message 26023 is raised. The session is
            // disposed first, so the catch has nothing to unlock.
            if (serverLock.ServerId < 0)
            {
                int iIDOut;
                using (serverLock)
                {
                    serverLock = null;
                }

                s = new string[2];
                iIDOut = p.ID;
                s[0] = iIDOut.ToString();
                s[1] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.UpdateProcessInstance", 26023, s);
            }
            else if (serverLock.ServerId > 0)
            {
                // The original request archive is forwarded to the owning server under the
                // caller's FQN, and that server answers the client. This one sends no reply of its
                // own.
                K2Cluster.ForwardMessage(ocon0, serverLock.ServerId, ar, ocon0.m_User.FQN);
                using (serverLock)
                {
                    serverLock = null;
                }
                return;
            }

            procInst = (ProcessInstance)serverLock.LockedItem;

            // Each refusal throws a plain exception with the resource text for completed, deleted
            // or terminated instances. The catch unlocks with true and sends the text to the
            // client.
            if (procInst.Status == ProcInstStatus.Completed)
            {
                anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PICompleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Deleted)
            {
                anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIDeleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Terminated)
            {
                anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PITerminated");
                throw new Exception(anAND[0]);
            }

            procInst.SetAuditInfo(ocon0.m_User.FQN, "Update Process");
            procInst.Priority = p.Priority;
            procInst.ExpectedDuration = p.ExpectedDuration;
            procInst.Folio = p.Folio;

            // Field values are matched by name; a client field name that is unknown to the stored
            // instance fails the whole update before it is saved.
            o = p.DataFields.GetEnumerator();
            while (o.MoveNext())
            {
                dataMyField = (SourceCode.Workflow.Client.DataField)o.Current;

                procInst.DataFields[dataMyField.Name].Value = dataMyField.Value;
            }

            o = p.XmlFields.GetEnumerator();
            while (o.MoveNext())
            {
                dataMyXmlField = (SourceCode.Workflow.Client.XmlField)o.Current;
                procInst.XmlFields[dataMyXmlField.Name].Value = dataMyXmlField.Value;
            }

            procInst.Save();

            // A Running instance is handed to RunLoadedProcess together with its lock, so the new
            // values take effect at once.
            if ((procInst.m_Status == ProcInstStatus.Running))
            {
                K2Server.m_WorkerThreadPool.QueueUserWorkItem(new WaitCallback(RunLoadedProcess), serverLock);
                serverLock = null;
            }
            else
            {
                if (serverLock != null && serverLock.IsLocked)
                {
                    serverLock.Unlock(false);
                    serverLock = null;
                }
            }

            ocon0.Send();
        }
        catch (Exception exception1)
        {
            e = exception1;
            ocon0.SendError(Module1.GetErrorMessage(e));

            // Failure releases a still-held lock with true after the error reply.
            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(true);
            }

            K2Server.RaiseException("EvlaRix.UpdateProcessInstance", e);
        }
    }
    /// <summary>
    /// Runs a stored instance one debug step. The archive carries the id, a debug status byte and a
    /// string that is read but not used. The reply carries id, status and the debug info collected
    /// during the run, and the lock is released before the reply is sent.
    /// </summary>
    public static void StepProcessInstance(object ocon, ArchiveX ar)
    {
        ArchiveX arRes;
        ProcInstLockSession serverLock = null;
        ProcessInstance procInst;
        ClientConnection ocon0;
        string[] s;
        Exception e;

        s = null;
        e = null;

        DoChecks();
        ocon0 = (ClientConnection)ocon;
        arRes = null;
        serverLock = null;

        try
        {
            int iIn = ar.GetInt32();
            // Routing by ServerId works as in UpdateProcessInstance: not found, forwarded, or
            // locked here.
            serverLock = K2Sql.LoadProcInst(iIn);

            if (serverLock.ServerId < 0)
            {
                int iIDOut;
                using (serverLock)
                {
                    serverLock = null;
                }

                s = new string[2];
                iIDOut = iIn;
                s[0] = iIDOut.ToString();
                s[1] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.StepProcessInstance", 26023, s);
            }
            else if (serverLock.ServerId > 0)
            {
                K2Cluster.ForwardMessage(ocon0, serverLock.ServerId, ar, ocon0.m_User.FQN);
                using (serverLock)
                {
                    serverLock = null;
                }
                return;
            }

            procInst = (ProcessInstance)serverLock.LockedItem;
            if (procInst.Status == ProcInstStatus.Completed)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PICompleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Deleted)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIDeleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Terminated)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PITerminated");
                throw new Exception(anAND[0]);
            }

            // Debug status and the trailing string are read only after the status checks, so a
            // refused instance leaves them unread.
            int iOut = ar.GetByte();
            procInst.m_DebugStatus = (ProcessDebugStatus)iOut;
            ar.GetString();
            procInst.SetAuditInfo(ocon0.m_User.FQN, "Debug Process");

            // The run happens on this thread so that its debug info is ready for the reply.
            procInst.SetStatus(ProcInstStatus.Running);
            procInst.Run();

            arRes = new ArchiveX();
            arRes.AddVersion(ocon0.m_Version);
            arRes.AddInt32(procInst.m_ID);
            arRes.AddByte((byte)procInst.m_Status);
            procInst.GetDebugInfo(arRes);

            // Unlocks with false before the reply is written and sent.
            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(false);
                serverLock = null;
            }

            arRes.Update();

            ocon0.Send(arRes);
        }
        catch (Exception exception1)
        {
            e = exception1;
            ocon0.SendError(Module1.GetErrorMessage(e));

            if(serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(true);
            }

            K2Server.RaiseException("EvlaRix.StepProcessInstance", e);
        }
        finally
        {
            if (arRes != null)
                arRes.Dispose();
        }
    }

    /// <summary>
    /// Older name for the synchronous IPC receive; it forwards unchanged to RecvIPCSync.
    /// </summary>
    public static void RecvIPC(object ocon, ArchiveX ar)
    {
        RecvIPCSync(ocon, ar);
    }
    /// <summary>
    /// Receives a request from another process instance, possibly on another server, to start a
    /// destination process. The IPC carries the destination process name, values for the new
    /// instance's fields and, for synchronous calls, the fields to return. If K2Sql reports the IPC
    /// as already created, its id is reused. Otherwise a new instance is built, saved as Running,
    /// locked and queued on the IPC pool. The caller gets a fixed reply: success flag, instance id
    /// and false.
    /// </summary>
    public static void RecvIPCSync(object ocon, ArchiveX ar)
    {
        ProcessInstance procMy;
        IPC ipcMy;
        ProcInstLockSession servLock = null;
        ArchiveX arRes;
        ArchiveX arResErr;
        ClientConnection ocon0;
        Process procInst;
        IPCReturn retMy;
        IPCField fieldOutMy, fieldMy, fieldIn;
        int id = 0;
        bool socketReady;
        bool sent;
        Exception e, e1;
        IEnumerator outFields, inFields;
        string[] s2, s1;
        procInst = null;
        outFields = null;
        fieldIn = null;
        retMy = null;
        inFields = null;
        fieldMy = null;
        fieldOutMy = null;
        s2 = null;
        s1 = null;
        e = null;
        e1 = null;
        ocon0 = (ClientConnection)ocon;
        procMy = null;
        arRes = null;
        arResErr = null;
        socketReady = false;
        sent = false;
        servLock = null;

        try
        {
            string szUserFQN = null;
            // The archive version is read before the IPC body; from version 6 a user FQN follows
            // the body.
            sbyte v = ar.Version;
            ipcMy = new IPC();
            ipcMy.Load(ar);
            if (v >= 6)
            {
                szUserFQN = ar.GetString();
            }

            // A sent FQN replaces the connection user, so rights and originator are those of the
            // source process's user.
            if (szUserFQN != null)
            {
                ocon0.m_User = new User(szUserFQN);
            }

            try
            {
                // Check if the IPC has been created on a cluster Node
                id = K2Sql.CheckIPCCreated(ipcMy);
                // An id other than 0 means the IPC was already turned into an instance, so a
                // repeated delivery gets the same id back instead of starting a second instance.
                if (id == 0)
                {
                    // check if the proc is available
                    procInst = GetProcess(ipcMy.m_DstProcess, 0, false);
                    // Version 0 with throwOnError false resolves the process name without raising,
                    // so a missing destination is reported here as message 25223.
                    if ((procInst == null))
                    {
                        string[] anAND = new string[1];
                        anAND[0] = ipcMy.m_DstProcess;
                        K2Server.GetLogger().ThrowLogMessage("EvlaRix.RecvIPCSync", 25223, anAND);
                    }

                    // check permissions
                    var listSimple = ocon0.m_User.GetAllRights();
                    // The destination needs Admin or Start rights for the caller. There is no
                    // Everyone-group shortcut in this check.
                    if (((listSimple.HasAdminRights(procInst.m_ProcSetID)) == false) && ((listSimple.HasStartRights(procInst.m_ProcSetID)) == false))
                    {
                        string[] anAND = new string[3];
                        anAND[0] = ocon0.m_User.FQN;
                        anAND[1] = string.Empty;
                        anAND[2] = procInst.Name;
                        K2Server.GetLogger().ThrowLogMessage("EvlaRix.RecvIPCSync", 24417, anAND);
                    }

                    // IPC instances always run in the "DEFAULT" layer.
                    procMy = new ProcessInstance(procInst);
                    string layerName = "DEFAULT";
                    procMy.m_LayerName = layerName;
                    procMy.m_Layer = procInst.m_Layers[layerName];
                    procMy.m_ExecutingProcID = procInst.m_ID;
                    procMy.SetAuditInfo(ocon0.m_User.FQN, "Start IPC");
                    procMy.AddProcAudit(Global.m_RM.GetString("ProcStarted"));

                    procMy.LoadFields();

                    outFields = ipcMy.m_OutFields.GetEnumerator();
                    while (outFields.MoveNext())
                    {
                        fieldOutMy = (IPCField)outFields.Current;
                        SourceCode.KO.IPCBindType dataIn = fieldOutMy.m_BindType;

                        // Bind type 0 and ActData write data fields with SetValueOnly. Every other
                        // bind type writes an XML field from the string form of the value.
                        if (dataIn != 0 && dataIn != IPCBindType.ActData)
                        {
                            procMy.XmlFields[fieldOutMy.m_Dst].m_Value = System.Convert.ToString(fieldOutMy.m_Value);
                        }
                        else
                        {
                            procMy.DataFields[fieldOutMy.m_Dst].SetValueOnly(fieldOutMy.m_Value);
                        }
                    }

                    // The fields count as loaded, so the values just set are not reloaded from the
                    // definition.
                    procMy.m_FieldsLoaded = true;

                    // The IPCReturn records the source instance, event, server and port, so the
                    // result can later be routed back to the caller.
                    retMy = new IPCReturn();
                    retMy.m_DstGuid = ipcMy.m_DstGuid;
                    retMy.m_DstUser = szUserFQN;
                    retMy.m_SrcProcInstID = ipcMy.m_SrcProcInstID;
                    retMy.m_SrcEventInstID = ipcMy.m_SrcEventInstID;
                    retMy.m_SrcServer = ipcMy.m_SrcServer;
                    retMy.m_SrcPort = ipcMy.m_SrcPort;

                    // Only synchronous IPCs copy the in-field mappings, since only they return
                    // values to the source.
                    if ((ipcMy.m_DstSync))
                    {
                        inFields = ipcMy.m_InFields.GetEnumerator();
                        while (inFields.MoveNext())
                        {
                            fieldIn = (IPCField)inFields.Current;
                            fieldMy = new IPCField();
                            fieldMy.m_Src = fieldIn.m_Src;
                            fieldMy.m_Dst = fieldIn.m_Dst;
                            fieldMy.m_Type = fieldIn.m_Type;
                            fieldMy.m_Value = fieldIn.m_Value;
                            fieldMy.m_BindType = fieldIn.m_BindType;
                            retMy.m_InFields.Add(fieldMy);
                        }
                    }

                    procMy._IPCReturn = retMy;
                    procMy._IsIPC = true;
                    // The destination instance itself always runs asynchronously on the pool, even
                    // when the IPC is synchronous for the caller.
                    procMy._Sync = false;
                    procMy.Priority = procInst.m_Priority;
                    procMy.ExpectedDuration = procInst.m_ExpectedDuration;
                    procMy.m_Folio = ipcMy.m_DstFolio;
                    procMy.m_Originator = ocon0.m_User;
                    // The instance takes the GUID chosen by the source.
                    procMy.m_Guid = ipcMy.m_DstGuid;
                    procMy.InitStart();

                    //set running and save the proc inst.
                    procMy.SetStatus(ProcInstStatus.Running);
                    procMy.Save();

                    // After the save the instance exists, so later failures are reported with its
                    // id and not as a failed start.
                    socketReady = true;
                    id = procMy.ID;

                    servLock = (ProcInstLockSession)K2Server.m_ProcInstManager.AcquireLock(new ProcInstLockItemData(procMy.m_ID), procMy);

                    if (servLock.IsLocked == false)
                    {
                        string[] anAND = new string[1];
                        anAND[0] = procMy.m_ID.ToString();
                        K2Server.GetLogger().LogMessage("EvlaRix.RecvIPCSync", 28083, anAND);

                        string[] anAND1 = new string[1];
                        anAND1[0] = procMy.m_ID.ToString();
                        K2Server.GetLogger().ThrowLogMessage("EvlaRix.RecvIPCSync", 28083, anAND1);
                    }

                    // The IPC pool, not the worker pool, runs these instances; the local is
                    // cleared because the queued callback now owns the lock.
                    K2Server.m_IPCThreadPool.QueueUserWorkItem(new WaitCallback(RunLoadedProcess), servLock);
                    servLock = null;
                }

                socketReady = true;
                // Success reply: the flag true, the instance id, then false.
                arRes = new ArchiveX();
                arRes.AddVersion(ocon0.m_Version);
                arRes.AddBool(true);
                arRes.AddInt32(id);
                arRes.AddBool(false);
                arRes.Update();

                ocon0.Send(arRes);
                sent = true;
            }
            catch (Exception exception1)
            {
                e1 = exception1;

                // A lock still held after a failure is released with true and cleared, so the
                // finally block does not unlock it again.
                if (servLock != null && servLock.IsLocked)
                {
                    servLock.Unlock(true);
                    servLock = null;
                }

                // A failure after the save is raised as 28076 and one before as 28042. Both reach
                // the outer catch, which decides the reply from socketReady.
                if ((socketReady))
                {
                    s1 = new string[1];
                    s1[0] = e1.Message;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix::RecvIPCSync", 28076, s1, e1);
                }
                else
                {
                    s2 = new string[1];
                    s2[0] = e1.Message;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix::RecvIPCSync", 28042, s2, e1);
                }
            }
        }
        catch (Exception exception2)
        {
            e = exception2;

            // check if exception was from the LoggerException and dont do a recursive call
            LoggerException exception = e as LoggerException;
            // LoggerExceptions already carry a formatted message and are logged as they are; other
            // exceptions are wrapped in message 28042.
            if (exception != null)
            {
                K2Server.GetLogger().LogExceptionMsg(exception);
            }
            else
            {
                string[] s3 = new string[1];
                s3[0] = e.Message;
                K2Server.GetLogger().LogExceptionMsg("EvlaRix.RecvIPCSync", 28042, s3, e);
            }

            // Only when the success reply was not sent: a saved instance gets its id and false,
            // and a failure before the save gets false and the error text.
            if ((sent == false))
            {
                arResErr = new ArchiveX();
                arResErr.AddVersion(ocon0.m_Version);
                arResErr.AddBool(socketReady);
                if ((socketReady))
                {
                    arResErr.AddInt32(id);
                    arResErr.AddBool(false);
                }
                else
                    arResErr.AddString(Module1.GetErrorMessage(e));

                arResErr.Update();

                ocon0.Send(arResErr);
            }
        }

        finally
        {
            if (arRes != null)
            {
                arRes.Dispose();
            }

            if (arResErr != null)
            {
                arResErr.Dispose();
            }

            // Any lock still held here is released with false.
            if (servLock != null && servLock.IsLocked)
            {
                servLock.Unlock(false);
            }
        }

    }

    /// <summary>
    /// Records that a destination instance has finished an IPC and its result can be fetched. It
    /// reads the result id and source instance id, plus a timeout and return status from archive
    /// version 19, and starts the fetch in K2Sql before it wakes the IPC queue.
    /// </summary>
    public static void RecvIPCReturn(object ocon, ArchiveX ar)
    {
        IPCStatus stat;
        string[] s;
        IPCReturnStatus returnStat;
        int timeout;
        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            int resID = ar.GetInt32();
            int procInstID = ar.GetInt32();
            timeout = 0;
            returnStat = SourceCode.KO.IPCReturnStatus.Ready;
            stat = SourceCode.KO.IPCStatus.Fetch;

            // Older archives default to timeout 0 and the Fetch status.
            if (ar.Version >= 19)
            {
                timeout = ar.GetInt32();
                returnStat = (SourceCode.KO.IPCReturnStatus)ar.GetByte();
                IPCStatus t;

                // A Deleted return status becomes FetchExpire; every other status keeps Fetch.
                if (returnStat == SourceCode.KO.IPCReturnStatus.Deleted)
                {
                    t = SourceCode.KO.IPCStatus.FetchExpire;
                }
                else
                {
                    t = stat;
                }

                stat = t;
            }

            // The IPC queue is checked right after the fetch is recorded, so it is processed
            // without waiting for the next cycle.
            K2Sql.StartIPCFetch(resID, procInstID, timeout, stat);
            K2IPC.Check(DateTime.Now);
            ocon0.Send();
        }
        catch (Exception e)
        {
            s = new string[1];
            s[0] = e.Message;
            K2Server.GetLogger().LogExceptionMsg("EvlaRix.RecvIPCReturn", 28081, s, e);
            ocon0.SendError(Module1.GetErrorMessage(e));
        }
    }

    /// <summary>
    /// Returns a stored IPC result by id. The reply is true followed by the IPCReturn, or false
    /// followed by an error text when the result is missing or reading fails.
    /// </summary>
    public static void RecvIPCFetch(object ocon, ArchiveX ar)
    {
        IPCReturn ipcMy;
        ArchiveX arOut;
        ClientConnection ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            string[] s;
            int resID = ar.GetInt32();
            ipcMy = K2Sql.GetIPCReturn(resID);
            if ((ipcMy != null))
            {
                arOut = new ArchiveX();
                arOut.AddVersion(ocon0.m_Version);
                arOut.AddBool(true);
                ipcMy.Save(arOut);
                arOut.Update();
                ocon0.Send(arOut);
            }
            else
            {
                // A missing result is raised as message 28074 and reaches the catch below, so the
                // client gets false and the message, not a SendError.
                s = new string[1];
                int intTest = resID;
                s[0] = intTest.ToString();

                K2Server.GetLogger().ThrowLogMessage("EvlaRix::RecvIPCFetch", 28074, s);
            }
        }
        catch (Exception e)
        {
            // The failure reply keeps the same layout as success with false as its flag, so the
            // caller reads a bool first in both cases.
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            arOut.AddBool(false);
            arOut.AddString(Module1.GetErrorMessage(e));
            arOut.Update();
            ocon0.Send(arOut);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Deletes a stored IPC result by id and answers true, or false with the error text.
    /// </summary>
    public static void RecvIPCReturnRemove(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        string[] s;
        ClientConnection ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            K2Sql.RemoveIPCReturn(ar.GetInt32());
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            arOut.AddBool(true);
            arOut.Update();
            ocon0.Send(arOut);
            // The IPC queue is woken only after the reply has been sent.
            K2IPC.Check(DateTime.Now);
        }
        catch (Exception e)
        {
            s = new string[1];
            s[0] = e.Message;
            K2Server.GetLogger().LogExceptionMsg("EvlaRix.RecvIPCReturnRemove", 28078, s, e);
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            arOut.AddBool(false);
            arOut.AddString(Module1.GetErrorMessage(e));
            arOut.Update();

            ocon0.Send(arOut);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }
    /// <summary>
    /// Repairs a failed IPC send. The fields are read as id, user name, source port, source session
    /// and source GUID, and that order must match the client.
    /// </summary>
    public static void RepairIPCError(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            int id, sourcePort;
            string username, sourceSession;
            id = ar.GetInt32();
            username = ar.GetString();
            sourcePort = ar.GetInt32();
            sourceSession = ar.GetString();

            string sourceGuid = ar.GetString();

            K2Sql.RepairIPCError(id, username, sourcePort, sourceSession, sourceGuid);
            K2IPC.Check(DateTime.Now);
            ocon0.Send();
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
        }
    }

    /// <summary>
    /// Repairs a failed IPC return. The field order here is id, source session, then source port,
    /// unlike RepairIPCError.
    /// </summary>
    public static void RepairIPCReturnError(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0 = (ClientConnection)ocon;
        try
        {
            int id, sourcePort;
            string sourceSession;

            id = ar.GetInt32();
            sourceSession = ar.GetString();
            sourcePort = ar.GetInt32();
            K2Sql.RepairIPCReturnError(id, sourceSession, sourcePort);
            K2IPC.Check(DateTime.Now);
            ocon0.Send();
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
        }
    }

    /// <summary>
    /// Binds a credential to a process for run-as execution. The binding is stored, the cached
    /// DEFAULT layer entry keyed by the credential server GUID is updated, and on a cluster the
    /// other nodes get the same change through an UpdateLayerCredentials message.
    /// </summary>
    public static void CreateRunAsEntry(object ocon, ArchiveX ar)
    {
        Guid credentialGuid, credentialServerGuid;
        int procID;
        ArchiveX arOut;
        ClientConnection ocon0;
        Process procMy;
        LayerEntry layerMy;
        arOut = null;
        procMy = null;
        layerMy = null;
        Exception e = null;

        ocon0 = (ClientConnection)ocon;

        try
        {
            // Read order: credential server GUID, credential GUID, process id.
            credentialServerGuid = ar.GetGuid();
            credentialGuid = ar.GetGuid();
            procID = ar.GetInt32();

            K2SQLNewInt.CreateRunAsEntry(credentialServerGuid, credentialGuid, procID);

            procMy = K2SQLNewInt.GetProcess(procID);
            // The DEFAULT layer is treated as a dictionary keyed by credential server GUID. A GUID
            // with no entry gives null, and the assignment below then fails.
            layerMy = (LayerEntry)((IDictionary)procMy.m_Layers["DEFAULT"])[credentialServerGuid];
            layerMy.m_CredentialGuid = credentialGuid;

            // The broadcast uses archive version 23 and carries process id, server GUID and
            // credential GUID in that order.
            if ((K2Cluster.m_Cluster == true))
            {
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)23);
                arOut.AddInt32((int)ClusterMsg.UpdateLayerCredentials);
                arOut.AddInt32(procID);
                arOut.AddGuid(credentialServerGuid);
                arOut.AddGuid(credentialGuid);
                arOut.Update();

                K2Cluster.BroadcastDBMessage(arOut);
            }

            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;

            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.CreateRunAsEntry", e);
        }
    }
    /// <summary>
    /// Removes a run-as binding and evicts the process from the cache so it is reloaded without the
    /// credential. On a cluster, other nodes get the same UpdateLayerCredentials message as
    /// CreateRunAsEntry, with Guid.Empty as the credential GUID.
    /// </summary>
    public static void DeleteRunAsEntry(object ocon, ArchiveX ar)
    {
        Guid credentialGuid, credentialServerGuid;
        int procID;
        ArchiveX arOut;
        ClientConnection ocon0;
        Exception e = null;

        ocon0 = (ClientConnection)ocon;

        arOut = null;

        try
        {
            credentialServerGuid = ar.GetGuid();
            // Pass Empty Guid to client nodes to indicate that cache entry can be removed if found
            credentialGuid = Guid.Empty;
            procID = ar.GetInt32();

            K2SQLNewInt.DeleteRunAsEntry(credentialServerGuid, procID);
            // Removing the cached process makes the next use reload it from the database, without
            // the deleted entry.
            K2SQLNewInt.RemoveProcess(procID, true);

            if ((K2Cluster.m_Cluster == true))
            {
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)23);
                arOut.AddInt32((int)ClusterMsg.UpdateLayerCredentials);
                arOut.AddInt32(procID);
                arOut.AddGuid(credentialServerGuid);
                arOut.AddGuid(credentialGuid);
                arOut.Update();

                K2Cluster.BroadcastDBMessage(arOut);
            }

            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.CreateRunAsEntry", e);
        }
    }

    /// <summary>
    /// Builds a comma-separated list of quoted, Unicode-prefixed group names for worklist queries,
    /// using the managed groups of user, or of shareduser when that is given. It only does anything
    /// when managed groups are enabled for worklists and the user has at least one. groupnames is
    /// replaced with the list, or with null when no name is left; in the other cases it is left as
    /// the caller passed it.
    /// </summary>
    public static void GetUserGroups(ref StringBuilder groupnames, User user, string shareduser)
    {
        if (K2Server.m_bManagedGroupForWorklist == true)
        {
            User userTmp;

            // An empty shareduser means the caller's own groups; otherwise a User is created for
            // the shared FQN and its groups are read.
            if (string.IsNullOrEmpty(shareduser))
            {
                userTmp = user;
            }
            else
            {
                userTmp = new User(shareduser);
            }

            if (userTmp.ManagedGroups != null && userTmp.ManagedGroups.Count > 0)
            {
                groupnames = new StringBuilder();
                int i = 0;

                for (; i < userTmp.ManagedGroups.Count; i++)
                {
                    // A comma goes before every entry after the first once something has been
                    // written. For example, groups "A" and "B" give N'A',N'B', and a list of ""
                    // and "B" gives just N'B'.
                    if (i > 0 && groupnames.Length > 0)
                    {
                        groupnames.Append(',');
                    }

                    string groupname = userTmp.ManagedGroups[i];

                    if (!string.IsNullOrEmpty(groupname))
                    {
                        // Each name is wrapped as N'...' with inner single quotes doubled, so a
                        // name a'b becomes N'a''b'.
                        groupnames.Append("N'");
                        groupnames.Append((groupname).Replace("'", "''"));
                        groupnames.Append('\'');

                    }
                }

                // If every name was empty, the result is null instead of an empty builder.
                if (groupnames.Length == 0)
                {
                    groupnames = null;
                }
            }
        }
    }
    /// <summary>
    /// Redirects a worklist item from its current destination to another user. Newer clients can
    /// also name the source user, a managed user or group, or an explicit destination. K2Sql does
    /// the redirect and returns a status: 0 means done here, a positive value is the server the
    /// request is forwarded to, and a negative value is reported as message 26023.
    /// </summary>
    public static void RedirectWorklistItem(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        string destUserFQN;
        int status;
        string groupname;
        string[] lID;
        Exception e;
        string srcUserFQN, destMe;
        int wlItemID;
        FQName destination;
        string actualMe;
        destMe = null;
        srcUserFQN = null;
        actualMe = null;
        destUserFQN = null;
        destination = null;
        lID = null;
        e = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            wlItemID = ar.GetInt32();
            // The requested destination is resolved to a full FQN before any version-dependent
            // fields are read.
            destination = K2Server.m_SecurityManager.GetFullyQualifiedName(ar.GetString());
            destMe = destination.FQN;
            srcUserFQN = string.Empty;

            // Version 10 adds the source user FQN and version 11 a group or managed user name.
            // Older clients default to empty values.
            if (ocon0.m_Version >= 10)
            {
                srcUserFQN = ar.GetString();
            }

            if (ocon0.m_Version >= 11)
            {
                groupname = ar.GetString();
            }
            else
            {
                groupname = string.Empty;
            }

            actualMe = groupname;
            destUserFQN = string.Empty;

            // From version 12, with no group name, the destination user comes from the archive and
            // defaults to the caller.
            if (ocon0.m_Version >= 12 && (string.IsNullOrEmpty(groupname)))
            {
                destUserFQN = ar.GetString();

                if ((string.IsNullOrEmpty(destUserFQN)))
                {
                    destUserFQN = ocon0.m_User.FQN;
                }
            }
            else if (VerifyManagedUser(ocon0.m_User, groupname))
            {
                // Otherwise a group name that VerifyManagedUser accepts, meaning the caller's own
                // FQN or a user they manage, becomes the compared FQN, and anything else falls
                // back to the caller.
                destination = K2Server.m_SecurityManager.GetFullyQualifiedName(actualMe);
                destUserFQN = destination.FQN;
            }
            else
            {
                destUserFQN = ocon0.m_User.FQN;
            }

            status = 0;

            // The redirect runs only when the resolved destination differs from destUserFQN,
            // ignoring case; otherwise status stays 0 and the client gets success with no change.
            if ((destMe.Equals(destUserFQN, System.StringComparison.CurrentCultureIgnoreCase) == false))
            {
                status = RedirectWorklistItemInternal(wlItemID, srcUserFQN, destMe, destUserFQN, ocon0.m_User.FQN, false);
            }

            if (status == 0)
            {
                ocon0.Send();
            }
            else if (status > 0)
            {
                // The original archive is forwarded to the server numbered by status; its user
                // argument is destUserFQN, not the caller.
                K2Cluster.ForwardMessage(ocon0, status, ar, destUserFQN);
            }
            else
            {
                lID = new string[2];
                int intTest = wlItemID;
                lID[0] = intTest.ToString();
                lID[1] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.RedirectWorklistItem", 26023, lID);
            }
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.RedirectWorklistItem", e);
        }
    }

    /// <summary>
    /// Returns the actioners of an activity instance as read by K2Sql from four ints and a string.
    /// </summary>
    public static void GetDelegatedUsers(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        ClientConnection ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            // C# evaluates arguments left to right, so the four GetInt32 calls and the GetString
            // read the archive in parameter order.
            K2Sql.GetActInstActioners(ar.GetInt32(), ar.GetInt32(), ar.GetInt32(), ar.GetInt32(), ar.GetString()).SaveClient(arOut);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetDelegatedUsers", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Releases a worklist item back to the pool. Newer clients can act for a managed user and name
    /// the allocated user to check against. The rules are kept in ReleaseWorklistItemInternal.
    /// </summary>
    public static void ReleaseWorklistItem(object ocon, ArchiveX ar)
    {
        string delegatedUserFQN = null;
        string whoToRunAs;
        string[] g;
        ClientConnection ocon0;
        Exception let = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            int wlid = ar.GetInt32();
            whoToRunAs = ocon0.m_User.FQN;
            delegatedUserFQN = string.Empty;

            // Version 11 adds an optional managed user name, and version 12 an allocated-user FQN.
            // A version 11 client leaves the allocated user empty, while older clients use the
            // caller.
            if (ocon0.m_Version >= 11)
            {
                string inputuserName = ar.GetString();

                if ((string.IsNullOrEmpty(inputuserName) == false))
                {
                    // Acting for another user requires VerifyManagedUser to accept it, else
                    // message 24419 is raised.
                    if (VerifyManagedUser(ocon0.m_User, inputuserName) == false)
                    {
                        g = new string[2];
                        g[0] = whoToRunAs;
                        g[1] = inputuserName;
                        K2Server.GetLogger().ThrowLogMessage("EvlaRix.ReleaseWorklistItem", 24419, g);
                    }

                    whoToRunAs = inputuserName;
                }

                // An empty allocated user from a version 12 client defaults to whoever the release
                // runs as.
                if (ocon0.m_Version >= 12)
                {
                    delegatedUserFQN = ar.GetString();
                    if ((string.IsNullOrEmpty(delegatedUserFQN)))
                    {
                        delegatedUserFQN = whoToRunAs;
                    }
                }
            }
            else
            {
                delegatedUserFQN = whoToRunAs;
            }

            ReleaseWorklistItemInternal(wlid, whoToRunAs, delegatedUserFQN);
            ocon0.Send();
        }
        catch (Exception e)
        {
            let = e;

            ocon0.SendError(Module1.GetErrorMessage(let));
            K2Server.RaiseException("EvlaRix.ReleaseWorklistItem", let);
        }
    }

    /// <summary>
    /// Puts a worklist item to sleep, optionally waking it after a time. The managed-user and
    /// allocated-user arguments follow the same version rules as ReleaseWorklistItem.
    /// </summary>
    public static void SleepWorklistItem(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        string processesUserFQN = null;
        string procInstOwnerUserFQN;
        string[] s;
        Exception e;

        ocon0 = (ClientConnection)ocon;
        e = null;

        try
        {
            int wlid = ar.GetInt32();
            // Read order: item id, auto-wake flag, then the interval.
            bool autoWake = ar.GetBool();
            int iAfter = ar.GetInt32();

            // process is owned by who is logged on
            procInstOwnerUserFQN = ocon0.m_User.FQN;
            processesUserFQN = string.Empty;

            if (ocon0.m_Version >= 11)
            {
                string inputuserName = ar.GetString();

                if ((string.IsNullOrEmpty(inputuserName) == false))
                {
                    if (VerifyManagedUser(ocon0.m_User, inputuserName) == false)
                    {
                        s = new string[2];
                        s[0] = procInstOwnerUserFQN;
                        s[1] = inputuserName;
                        K2Server.GetLogger().ThrowLogMessage("EvlaRix.SleepWorklistItem", 24419, s);
                    }

                    procInstOwnerUserFQN = inputuserName;
                }

                if (ocon0.m_Version >= 12)
                {
                    processesUserFQN = ar.GetString();
                    if ((string.IsNullOrEmpty(processesUserFQN)))
                    {
                        processesUserFQN = procInstOwnerUserFQN;
                    }
                }
            }
            else
            {
                processesUserFQN = procInstOwnerUserFQN;
            }

            // The owner is the user the request acts for, and processesUserFQN is the allocated
            // user checked by SleepWorklistItemInternal.
            SleepWorklistItemInternal(wlid, procInstOwnerUserFQN, processesUserFQN, autoWake, iAfter);
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.SleepWorklistItem", e);
        }
    }

    /// <summary>
    /// Moves an activity to a different activity, optionally assigning it to a user as owner. The
    /// result routes the request like RedirectWorklistItem: 0 means done here, a positive value is
    /// the server to forward to, and a negative value is reported as message 26023.
    /// </summary>
    public static void GotoActivity(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        int iOut;
        string[] s;
        Exception e;
        string delegatedUser;
        bool assignAsOwner;

        e = null;
        s = null;
        delegatedUser = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            int actid = ar.GetInt32();
            string destUserFQN = ar.GetString();
            assignAsOwner = ar.GetBool();
            delegatedUser = string.Empty;

            // The delegated user is gated on the archive's own version 14, not on the connection
            // version.
            if (ar.Version >= 14)
            {
                delegatedUser = ar.GetString();
            }

            iOut = GotoActivityInternal(null, actid, ocon0.m_User, delegatedUser, destUserFQN, assignAsOwner);

            if (iOut == 0)
            {
                ocon0.Send();
            }
            else if (iOut > 0)
            {
                K2Cluster.ForwardMessage(ocon0, iOut, ar, ocon0.m_User.FQN);
            }
            else if (iOut < 0)
            {
                s = new string[2];
                int intTest = actid;
                s[0] = intTest.ToString();
                s[1] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.GotoActivity", 26023, s);
            }
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GotoActivity", e);
        }
    }

    /// <summary>
    /// Wakes a sleeping worklist item by id. It runs from the server side without a client, so
    /// errors are only reported and not rethrown.
    /// </summary>
    public static void WakeWorklistItem(int wid)
    {
        try
        {
            K2Sql.WakeWorklistItem(wid);
        }
        catch (Exception e)
        {
            K2Server.RaiseException("EvlaRix.WakeWorklistItem", e);
        }
    }

    /// <summary>
    /// Reports whether an async item exists and, if so, its date in UTC.
    /// </summary>
    public static void GetAsyncItem(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        K2AsyncItem item;
        DateTime procInstDateTime;
        ClientConnection ocon0 = (ClientConnection)ocon;

        arOut = null;

        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);

            int piid = ar.GetInt32();
            int itemID = ar.GetInt32();
            // The type byte is cast to the client AsyncType enum without checks, so an unknown
            // byte reaches the query as it is.
            SourceCode.Workflow.Client.AsyncType itemType = (SourceCode.Workflow.Client.AsyncType)ar.GetByte();
            item = K2Sql.GetAsyncItem(piid, itemID, itemType);

            if ((item != null))
            {
                arOut.AddBool(true);
                // The stored date is converted with ToUniversalTime, so a local time is sent as
                // UTC.
                procInstDateTime = item.m_Date.ToUniversalTime();
                arOut.AddDateTime(procInstDateTime);
            }
            else
            {
                arOut.AddBool(false);
            }

            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetAsyncItem", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Stores uploaded content for an attachment under the connection user and returns the updated
    /// attachment, or an empty reply when K2Sql returns none.
    /// </summary>
    public static void UploadAttachmentContent(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        // Cast to the interface, not ClientConnection, so any connection type that implements it
        // can call this handler.
        IWorkflowClientConnection ocon0 = (IWorkflowClientConnection)ocon;

        arOut = null;

        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);

            int id = ar.GetInt32();
            WorkflowAttachment attach;
            string who;
            byte[] dataIn = ar.GetByteArray();
            who = ocon0.m_User.FQN;
            attach = K2Sql.UploadAttachmentContent(id, dataIn, who);

            if (attach != null)
            {
                attach.Save(arOut);
                arOut.Update();
                ocon0.Send(arOut);
            }
            else
            {
                ocon0.Send(null);
            }
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.UploadAttachmentContent", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Releases a worklist slot after checking that the caller may do so. Allowed are the allocated
    /// user, a server admin, or a process admin for the slot. K2Sql returns a list whose first
    /// element is a code: 1 and 2 are raised as errors, 3 means success and carries the item id,
    /// instance id and name, and any other code is ignored.
    /// </summary>
    public static void ReleaseWorklistItemInternal(int slotid, string userfqn, string allocusr)
    {
        string[] d, idx;
        ArrayList arList;
        string[] sArray;
        int returnCode;
        int wlid, procInstID;
        DateTime dt;
        string wlName, szMessage;
        byte admin;
        int intTest;
        // Both the allocated-user and admin checks must fail before the slower process-admin check
        // runs.
        if ((VerifyAllocatedUser(allocusr, slotid) == false) && (VerifyAdminUser(userfqn) == false))
        {
            admin = 0;

            // also check if the released item is for the procinst owners rights
            if ((slotid > 0) && (string.IsNullOrEmpty(userfqn) == false))
            {
                // The process-admin check needs a positive slot id and a user; otherwise admin
                // stays 0 and the release is refused with message 26033.
                admin = ((K2Sql.VerifyProcAdminForSlot(slotid, userfqn) == true) ? ((byte)1) : ((byte)0));
            }

            if (admin == 0)
            {
                idx = new string[2];
                intTest = slotid;
                idx[0] = intTest.ToString();
                idx[1] = userfqn;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.ReleaseWorklistItemInternal", 26033, idx);
            }
        }

        arList = K2Sql.ReleaseWorklistItem(slotid);
        // Element 0 is the code as an int; elements 1 to 3 are only read for code 3.
        returnCode = (int)arList[0];

        switch (returnCode)
        {
            case (1):
                {
                    d = new string[2];
                    intTest = slotid;
                    d[0] = intTest.ToString();
                    d[1] = userfqn;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.ReleaseWorklistItemInternal", 26030, d);
                    break;
                }
            case (2):
                {
                    sArray = new string[2];
                    intTest = slotid;
                    sArray[0] = intTest.ToString();
                    sArray[1] = userfqn;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.ReleaseWorklistItemInternal", 26033, sArray);
                    break;
                }
            case (3):
                {
                    // all ok
                    wlid = (int)arList[1];
                    procInstID = (int)arList[2];
                    wlName = (string)arList[3];

                    // On success the slot's field data for the allocated user is reset before the
                    // audit is written.
                    ResetSlotFieldDataInternal(wlid, procInstID, slotid, allocusr);

                    sArray = new string[2];
                    sArray[0] = wlName;
                    sArray[1] = userfqn;
                    // The audit text is the "WLItemReleased" resource formatted with the item name
                    // and user.
                    szMessage = string.Format(Global.m_RM.GetString("WLItemReleased"), sArray);
                    dt = DateTime.Now;
                    K2Sql.LogActInstAudit(wlid, procInstID, userfqn, dt, szMessage);
                    K2Server.GetLogger().LogMessage("EvlaRix.ReleaseWorklistItem", 28058, sArray);
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Opens a worklist for the caller or a managed user. It handles a platform and managed user
    /// passed as strings, old-client filters, legacy serial numbers and eager field loading for
    /// very old clients. The reply is the worklist plus, from version 2, a fixed trailer.
    /// </summary>
    public static void OpenWorklist(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        IEnumerator o;
        SourceCode.Workflow.Client.WorklistItem l;
        string platform;
        SourceCode.Workflow.Client.DataField dataMyField;
        SourceCode.Workflow.Client.WCFilter clientFilter, completedFilter;
        User lUser = null;
        string poll = null;
        SourceCode.Workflow.Client.XmlField xdataMyField;
        string[] s;
        SourceCode.Workflow.Client.WorklistCriteria filter;
        SourceCode.Workflow.Client.Worklist worklist;
        System.Exception theException = null;
        IEnumerator os = null;
        ArrayList users;
        IntList ints = null;

        ClientConnection ocon0;
        DateTime currDateTime;

        ocon0 = (ClientConnection)ocon;
        arOut = null;

        try
        {
            filter = new SourceCode.Workflow.Client.WorklistCriteria();

            // An empty platform falls back to the server default.
            platform = ar.GetString();
            if ((platform == null || platform.Length == 0))
            {
                platform = K2Server.m_DefaultPlatform;
            }

            filter.m_Platform = platform;
            lUser = null;

            // check for managed/impersonation user fqn
            poll = ar.GetString();
            // An empty second string means the caller's own worklist; any other value must be the
            // caller or a user VerifyManagedUser accepts, else message 24419 is raised.
            if ((string.IsNullOrEmpty(poll)))
            {
                // a normal call
                poll = ocon0.m_User.FQN;

                if ((K2Server.m_bManagedGroupForWorklist == true))
                {
                    // save space and use the logged in user
                    lUser = ocon0.m_User;
                }
            }
            else
            {
                if ((VerifyManagedUser(ocon0.m_User, poll) == false))
                {
                    // user has no permission to request other user's worklist
                    s = new string[2];
                    s[0] = ocon0.m_User.FQN;
                    s[1] = poll;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.OpenWorklist", 24419, s);
                }
            }

            // if we didnt store the ocon user directly above and are in managed groups mode, check the managed users group here
            if (lUser == null && K2Server.m_bManagedGroupForWorklist == true)
            {
                // In managed-group mode a User is created for the managed FQN so that its groups
                // are used in the query.
                lUser = new User(poll);
            }

            // Dynamic destination queues are refreshed first, so the worklist reflects current
            // queue membership.
            K2DestQueue.DynamicDestQueuesRefresh();
            // Clients before version 10 get two fixed filters added on worklist item owner, built
            // from numeric enum values.
            if (ocon0.m_Version < 10)
            {
                completedFilter = new SourceCode.Workflow.Client.WCFilter();
                completedFilter.m_Logical = (SourceCode.Workflow.Client.WCLogical)2;
                completedFilter.m_Field = (SourceCode.Workflow.Client.WCField)29;
                completedFilter.m_SubField = ((SourceCode.Workflow.Client.WCWorklistItemOwner)1).ToString();
                completedFilter.m_Value = 0;
                clientFilter = new SourceCode.Workflow.Client.WCFilter();
                clientFilter.m_Logical = (SourceCode.Workflow.Client.WCLogical)1;
                clientFilter.m_Field = (SourceCode.Workflow.Client.WCField)29;
                clientFilter.m_SubField = ((SourceCode.Workflow.Client.WCWorklistItemOwner)2).ToString();
                clientFilter.m_Value = 0;
                filter.m_Filters.Add(completedFilter);
                filter.m_Filters.Add(clientFilter);
            }

            // Old clients, before version 10, pass true as the fifth OpenWorklist argument, newer
            // ones false.
            byte valueUse;
            if ((ocon0.m_Version < 10))
            {
                valueUse = 1;
            }
            else
            {
                valueUse = 0;
            }

            // Managed groups are only passed when managed-group mode produced a User; otherwise
            // the query gets null.
            if (lUser != null)
            {
                users = lUser.ManagedGroups.m_Items;
            }
            else
            {
                users = null;
            }

            worklist = SourceCode.Workflow.Runtime.Worklist.Worklist.OpenWorklist(K2Server.m_ConStr, poll, users, filter, (valueUse != 0), K2Server.m_UseWorklistQueryHints, K2Server.m_SqlMaxDopWorklist, K2Server.m_IdentityService);

            // Clients before version 10 get serial numbers rebuilt from instance and event ids
            // with Module1.GetEventKey.
            if (ocon0.m_Version < 10)
            {
                os = worklist.GetEnumerator();
                while (os.MoveNext())
                {
                    l = (SourceCode.Workflow.Client.WorklistItem)os.Current;
                    if (ocon0.m_Version < 10)
                    {
                        l.m_SerialNumber = Module1.GetEventKey(l.m_ProcInst.m_ID, l.m_EventInst.m_ID);
                    }

                    // Clients before version 2 cannot load fields on demand, so every unloaded
                    // data and XML field of the instance and the activity destination is loaded
                    // here and marked loaded.
                    if (ocon0.m_Version < 2)
                    {
                        o = l.m_ProcInst.DataFields.GetEnumerator();

                        while (o.MoveNext())
                        {
                            dataMyField = (SourceCode.Workflow.Client.DataField)o.Current;
                            if ((dataMyField.m_Loaded == false))
                            {
                                dataMyField.m_Value = SourceCode.KO.DataField.LoadValueOnDemand(dataMyField.m_ProcInst.ID, dataMyField.m_ID, (SourceCode.KO.DataType)dataMyField.m_Type);
                                dataMyField.m_Loaded = true;
                            }
                        }

                        o = l.m_ProcInst.XmlFields.GetEnumerator();
                        while (o.MoveNext())
                        {
                            xdataMyField = (SourceCode.Workflow.Client.XmlField)o.Current;
                            if ((xdataMyField.m_Loaded == false))
                            {
                                xdataMyField.m_Value = K2SqlShared.LoadStringFieldOnDemand(xdataMyField.m_ProcInst.ID, xdataMyField.m_ID);
                                xdataMyField.m_Loaded = true;
                            }
                        }

                        o = l.m_ActInstDest.DataFields.GetEnumerator();
                        while (o.MoveNext())
                        {
                            dataMyField = (SourceCode.Workflow.Client.DataField)o.Current;
                            if ((dataMyField.m_Loaded == false))
                            {
                                dataMyField.m_Value = SourceCode.KO.DataField.LoadValueOnDemand(dataMyField.m_ProcInst.ID, dataMyField.m_ID, (SourceCode.KO.DataType)dataMyField.m_Type);
                                dataMyField.m_Loaded = true;
                            }
                        }

                        o = l.m_ActInstDest.XmlFields.GetEnumerator();
                        while (o.MoveNext())
                        {
                            xdataMyField = (SourceCode.Workflow.Client.XmlField)o.Current;
                            if ((xdataMyField.m_Loaded == false))
                            {
                                xdataMyField.m_Value = K2SqlShared.LoadStringFieldOnDemand(xdataMyField.m_ProcInst.ID, xdataMyField.m_ID);
                                xdataMyField.m_Loaded = true;
                            }
                        }
                    }
                }
            }

            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            if (ocon0.m_Version >= 5)
            {
                worklist.SaveServer(arOut);
            }
            else
            {
                worklist.SaveOld(arOut);
            }

            // From version 2 the reply ends with an empty IntList, two Int64 zeros and the
            // server's local time.
            if (ocon0.m_Version > 1)
            {
                ints = new IntList();
                ints.Save(arOut);
                arOut.AddInt64(0);
                arOut.AddInt64(0);
                currDateTime = DateTime.Now;
                arOut.AddDateTime(currDateTime);
            }

            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            theException = e;
            ocon0.SendError(Module1.GetErrorMessage(theException));
            K2Server.RaiseException("EvlaRix.OpenWorklist", theException);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Opens a worklist from a full criteria object sent by the client, with the managed user taken
    /// from the criteria. The rights, managed-group and serial-number rules follow OpenWorklist,
    /// but without the old-client filters, eager field loading or reply trailer.
    /// </summary>
    public static void OpenWorklist2(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        User lUser = null;
        string poll = null;
        string[] s;
        SourceCode.Workflow.Client.WorklistCriteria filter;
        SourceCode.Workflow.Client.Worklist worklist;
        System.Exception theException = null;
        arOut = null;

        ClientConnection ocon0 = (ClientConnection)ocon;
        try
        {
            filter = new SourceCode.Workflow.Client.WorklistCriteria();

            // load the new filter passed in the ArchiveX structure
            filter.Load(ar);

            // The criteria were loaded from the archive just above, so the managed user comes from
            // that object.
            lUser = null;
            poll = filter.m_ManagedUser;

            // An empty managed user means the caller; any other must pass VerifyManagedUser, else
            // message 24419 is raised.
            if (string.IsNullOrEmpty(poll))
            {
                poll = ocon0.m_User.FQN;

                if (K2Server.m_bManagedGroupForWorklist == true)
                {
                    lUser = ocon0.m_User;
                }
            }
            else
            {
                if (VerifyManagedUser(ocon0.m_User, poll) == false)
                {
                    s = new string[2];
                    s[0] = ocon0.m_User.FQN;
                    s[1] = poll;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.OpenWorklist", 24419, s);
                }
            }

            if (lUser == null && K2Server.m_bManagedGroupForWorklist == true)
            {
                lUser = new User(poll);
            }

            K2DestQueue.DynamicDestQueuesRefresh();

            byte valueUse;
            if ((ocon0.m_Version < 10))
            {
                valueUse = 1;
            }
            else
            {
                valueUse = 0;
            }

            worklist = SourceCode.Workflow.Runtime.Worklist.Worklist.OpenWorklist(K2Server.m_ConStr, poll, (lUser != null ? lUser.ManagedGroups.m_Items : null), filter, (valueUse != 0), K2Server.m_UseWorklistQueryHints, K2Server.m_SqlMaxDopWorklist, K2Server.m_IdentityService);
            // Clients before version 10 also get rebuilt serial numbers here.
            if (ocon0.m_Version < 10)
            {
                foreach (SourceCode.Workflow.Client.WorklistItem item in worklist)
                {
                    item.m_SerialNumber = Module1.GetEventKey(item.m_ProcInst.m_ID, item.m_EventInst.m_ID);
                }
            }

            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);

            if (ocon0.m_Version >= 5)
            {
                worklist.SaveServer(arOut);
            }
            else
            {
                worklist.SaveOld(arOut);
            }

            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            theException = e;
            ocon0.SendError(Module1.GetErrorMessage(theException));
            K2Server.RaiseException("EvlaRix.OpenWorklist2", theException);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Loads a single field value on demand. With the first bool true it reads a stored instance
    /// value by instance id and field id, as bytes or string. With false it reads the default value
    /// from a process definition, walking back through older versions until one declares the field;
    /// a data field may come back as bytes or string, while an XML field always comes back as a
    /// string.
    /// </summary>
    public static void LoadFieldOnDemand(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        Process procInst;
        string field;
        DataFieldDefinition fieldMyDef;
        Process procInstParam;
        ClientConnection ocon0 = (ClientConnection)ocon;

        arOut = null;

        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            // Everything after this flag depends on it: true is followed by instance id, field id
            // and binary flag, false by data-flag, process id, field name and binary flag.
            bool ip = ar.GetBool();

            if ((ip == true))
            {
                int piid = ar.GetInt32();
                int dataID = ar.GetInt32();
                bool isBinary = ar.GetBool();

                if ((isBinary))
                {
                    arOut.AddByteArray(K2SqlShared.LoadBinaryFieldOnDemand(piid, dataID));
                }
                else
                {
                    arOut.AddString(K2SqlShared.LoadStringFieldOnDemand(piid, dataID));
                }
            }
            else
            {
                bool defro = ar.GetBool();
                int procID = ar.GetInt32();
                field = ar.GetString();
                bool binary = ar.GetBool();
                procInstParam = K2Sql.GetProcess(procID);
                // An unknown process id is raised as message 25223 with the text "ID:" and the id.
                if ((procInstParam == null))
                {
                    string strExcept = string.Format("ID:{0}", procID);
                    string[] s1 = new string[1];
                    s1[0] = strExcept;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.LoadFieldOnDemand", 25223, s1);
                }

                // true selects data field definitions and false selects XML field definitions.
                if ((defro))
                {
                    procInst = procInstParam;
                    // The walk steps down one version at a time. For example, if version 3 lacks
                    // the field and version 2 has it, the loop loads version 2 and stops. If none
                    // has it, the walk stops on version 1, and the lookup below then runs against
                    // version 1.
                    while (procInst.m_DataFieldDefs.Contains(field) == false)
                    {
                        int version = procInst.m_Version - 1;
                        if (version <= 0)
                        {
                            break;
                        }

                        // get previous version
                        procInst = K2Sql.GetProcess(K2Sql.GetProcID(procInst.m_FullName, version, false));
                        if ((procInst == null))
                        {
                            break;
                        }
                    }

                    // procInst is null only when an older version failed to load; that is raised
                    // as message 28005 with the field name.
                    if ((procInst == null))
                    {
                        string[] s1 = new string[1];
                        s1[0] = field;
                        K2Server.GetLogger().ThrowLogMessage("EvlaRix.LoadFieldOnDemand", 28005, s1);
                    }

                    fieldMyDef = procInst.m_DataFieldDefs[field];
                    if ((binary))
                    {
                        // Binary fields are converted from their definition type and default value
                        // to bytes; others are sent as their string form.
                        arOut.AddByteArray(SourceCode.KO.DataField.GetBytes(fieldMyDef.m_Type, fieldMyDef.m_Value));
                    }
                    else
                    {
                        arOut.AddString(System.Convert.ToString(fieldMyDef.m_Value));
                    }
                }
                else
                {
                    SourceCode.KO.XmlFieldDefinition xmlField;

                    // check this version and walk back through the chain as before
                    procInst = procInstParam;

                    while (procInst.m_XmlFieldDefs.Contains(field) == false)
                    {
                        int version = procInst.m_Version - 1;
                        if ((version <= 0))
                        {
                            break;
                        }

                        procInst = K2Sql.GetProcess(K2Sql.GetProcID(procInst.m_FullName, version, false));
                        if ((procInst == null))
                        {
                            break;
                        }
                    }

                    if ((procInst == null))
                    {
                        string d7 = field;
                        string[] anAND = new string[1];
                        anAND[0] = d7;
                        K2Server.GetLogger().ThrowLogMessage("EvlaRix.LoadFieldOnDemand", 28005, anAND);
                    }

                    // The same walk for XML fields ends by sending the definition's default value
                    // as a string.
                    xmlField = procInst.m_XmlFieldDefs[field];
                    arOut.AddString(xmlField.m_Value);
                }
            }

            arOut.Update();

            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.LoadFieldOnDemand", e);
        }
        finally
        {
            if (arOut != null)
                arOut.Dispose();
        }
    }

    /// <summary>
    /// Loads a data field's value and metadata for a client. With actid 0 the field is on the
    /// process, walking back through versions as in LoadFieldOnDemand; otherwise it is on the
    /// activity, found by id and then by name. A non-zero field id reads the stored instance value;
    /// 0 sends the definition's default. The metadata string follows, or an empty string.
    /// </summary>
    public static void LoadDataFieldOnDemand(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        Process procInst = null;
        SourceCode.KO.DataFieldDefinition fieldDataMy;
        SourceCode.KO.Activity actInst;
        Process procMyParam;
        int piid, fieldID, actid;
        string[] s;
        string sName;
        ClientConnection ocon0;
        Exception e = null;

        actInst = null;
        e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;

        try
        {
            // Read order: field id, instance id, process id, activity id, field name, binary flag.
            fieldID = ar.GetInt32();
            piid = ar.GetInt32();
            int procID = ar.GetInt32();
            actid = ar.GetInt32();
            string field = ar.GetString();
            bool isBinary = ar.GetBool();
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            procMyParam = K2Sql.GetProcess(procID);
            fieldDataMy = null;
            if ((actid == 0))
            {
                procInst = procMyParam;
                while (procInst.m_DataFieldDefs.Contains(field) == false)
                {
                    int version = procInst.m_Version - 1;
                    if (version <= 0)
                    {
                        break;
                    }

                    // get previous version
                    procInst = K2Sql.GetProcess(K2Sql.GetProcID(procInst.m_FullName, version, false));
                    if ((procInst == null))
                    {
                        break;
                    }
                }

                if ((procInst == null))
                {
                    s = new string[1];
                    s[0] = field;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.LoadDataFieldOnDemand", 28005, s);
                }

                fieldDataMy = procInst.m_DataFieldDefs[field];
            }
            else
            {
                // The activity is searched by id in this process version; if that fails, its name
                // from K2Sql is used, which covers an activity whose id differs in this version.
                actInst = procMyParam.Activities.Find(actid);
                if ((actInst == null))
                {
                    actInst = procMyParam.Activities.Find(K2Sql.GetActName(actid));
                }

                fieldDataMy = actInst.GetDataFieldDef(field);
            }

            // A non-zero field id means the instance has a stored value, so it is loaded; 0 falls
            // back to the definition's default value.
            if ((fieldID != 0))
            {
                if ((isBinary))
                {
                    arOut.AddByteArray(K2SqlShared.LoadBinaryFieldOnDemand(piid, fieldID));
                }
                else
                {
                    arOut.AddString(K2SqlShared.LoadStringFieldOnDemand(piid, fieldID));
                }
            }
            else if ((isBinary))
            {
                arOut.AddByteArray(SourceCode.KO.DataField.GetBytes(fieldDataMy.m_Type, fieldDataMy.m_Value));
            }
            else
            {
                arOut.AddString(System.Convert.ToString(fieldDataMy.m_Value));
            }

            // Missing metadata is sent as an empty string, so the reply always has two entries.
            sName = string.Empty;
            if ((fieldDataMy != null) && (fieldDataMy.m_MetaData != null))
            {
                sName = fieldDataMy.m_MetaData;
            }

            arOut.AddString(sName);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.LoadDataFieldOnDemand", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Loads an XML field for a client in the same way as LoadDataFieldOnDemand. It always answers
    /// with four strings: value, metadata, schema and XSL.
    /// </summary>
    public static void LoadXmlFieldOnDemand(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        Process procInst;
        SourceCode.KO.XmlFieldDefinition fieldXmlMy;
        SourceCode.KO.Activity actInst;
        Process procMyParam;
        ClientConnection ocon0 = (ClientConnection)ocon;

        arOut = null;

        try
        {
            int fieldID = ar.GetInt32();
            int piid = ar.GetInt32();
            int procID = ar.GetInt32();
            int actid = ar.GetInt32();
            string field = ar.GetString();
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            procMyParam = K2Sql.GetProcess(procID);
            fieldXmlMy = null;
            if ((actid == 0))
            {
                procInst = procMyParam;

                while (procInst.m_XmlFieldDefs.Contains(field) == false)
                {
                    int version = procInst.m_Version - 1;
                    if (version <= 0)
                    {
                        break;
                    }

                    // get previous version
                    procInst = K2Sql.GetProcess(K2Sql.GetProcID(procInst.m_FullName, version, false));
                    if ((procInst == null))
                    {
                        break;
                    }
                }

                // If loading an older version failed, the lookup falls back to the version the
                // client asked for.
                fieldXmlMy = (procInst != null ? procInst : procMyParam).m_XmlFieldDefs[field];
            }
            else
            {
                actInst = procMyParam.Activities.Find(actid);
                if ((actInst == null))
                {
                    actInst = procMyParam.Activities.Find(K2Sql.GetActName(actid));
                }

                fieldXmlMy = actInst.GetXmlFieldDef(field);
            }

            // A stored instance value is preferred when the field id is not 0; otherwise the
            // definition's default value is sent.
            if ((fieldID != 0))
            {
                arOut.AddString(K2SqlShared.LoadStringFieldOnDemand(piid, fieldID));
            }
            else
            {
                arOut.AddString(fieldXmlMy.m_Value);
            }

            arOut.AddString(fieldXmlMy.m_MetaData);
            arOut.AddString(fieldXmlMy.m_Schema);
            arOut.AddString(fieldXmlMy.m_Xsl);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.LoadXmlFieldOnDemand", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }
    /// <summary>
    /// Returns the view of a process instance. The caller needs Admin or View on its process set,
    /// or ViewPart together with having taken part in that instance. From archive version 16 the
    /// client can send view options.
    /// </summary>
    public static void ViewProcessInstance(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        string[] d = null;
        IWorkflowClientConnection ocon0;
        Exception e = null;
        RightsList rights = null;
        int v, p;
        SourceCode.Workflow.Client.ViewData viewData;
        viewData = null;
        e = null;
        ocon0 = (IWorkflowClientConnection)ocon;

        arOut = null;

        try
        {
            p = ar.GetInt32();
            v = K2SQLNewInt.GetPSIDFromPIID(p);
            ocon0.m_User.GetAllRights();
            rights = ocon0.m_User.m_RightsList;
            // Admin or View allows it at once; ViewPart alone also needs
            // HasUserParticipatedInProcInst to return true, otherwise message 28023 is raised.
            if (((rights.HasAdminRights(v)) == false) && ((rights.HasViewRights(v)) == false))
            {
                if (((rights.HasViewPartRights(v)) == false) || (K2SQLNewInt.HasUserParticipatedInProcInst(p, ocon0.m_User.FQN) == false))
                {
                    d = new string[1];
                    d[0] = ocon0.m_User.FQN;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.ViewProcessInstance", 28023, d);
                }
            }

            viewData = new SourceCode.Workflow.Client.ViewData();
            // Older archives get a default ViewData, not null, unlike ViewProcessDefinition.
            if (ar.Version > 15)
            {
                viewData.Load(ar);
            }

            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            arOut.AddString(K2SQLNewInt.ViewProcInst(p, viewData));
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.ViewProcessInstance", e);

            string[] anAND = new string[1];
            anAND[0] = Module1.GetErrorMessage(e);
            K2Server.GetLogger().LogMessage("EvlaRix.ViewProcessInstance", 1, anAND);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns the view of a process definition to callers with Admin, View or ViewPart rights on
    /// its process set.
    /// </summary>
    public static void ViewProcessDefinition(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        ClientConnection ocon0;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            SourceCode.Workflow.Client.ViewData viewData;
            RightsList list = null;
            string[] s = null;
            int p = ar.GetInt32();
            int v;

            v = K2Sql.GetPSIDFromPID(p);
            ocon0.m_User.GetAllRights();
            list = ocon0.m_User.m_RightsList;

            // ViewPart is enough here without any participation check, since no instance is
            // involved.
            if (((list.HasAdminRights(v)) == false) && ((list.HasViewRights(v)) == false)
                && ((list.HasViewPartRights(v)) == false))
            {
                s = new string[1];
                s[0] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.ViewProcessDefinition", 28023, s);
            }

            viewData = null;
            // Older archives pass null view data to K2Sql.ViewProc.
            if (ar.Version > 15)
            {
                viewData = new SourceCode.Workflow.Client.ViewData();
                viewData.Load(ar);
            }

            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            arOut.AddString(K2Sql.ViewProc(p, viewData));
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception exception12)
        {
            e = exception12;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.ViewProcessDefinition", e);

            string[] anAND = new string[1];
            anAND[0] = Module1.GetErrorMessage(e);
            K2Server.GetLogger().LogMessage("EvlaRix.ViewProcessDefinition", 1, anAND);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Lists the views of a process definition under the same rights rule as ViewProcessDefinition.
    /// </summary>
    public static void GetProcessDefinitionViews(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        ClientConnection ocon0;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            RightsList list = null;
            string[] s = null;
            SourceCode.Workflow.Client.ViewList views;
            int p = ar.GetInt32();
            int v;

            // The process id is mapped to its process set id because rights are kept per process
            // set.
            v = K2Sql.GetPSIDFromPID(p);
            ocon0.m_User.GetAllRights();
            list = ocon0.m_User.m_RightsList;

            if (((list.HasAdminRights(v)) == false) && ((list.HasViewRights(v)) == false) && ((list.HasViewPartRights(v)) == false))
            {
                s = new string[1];
                s[0] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.GetProcessDefinitionViews", 28023, s);
            }

            views = K2Sql.GetProcViews(p);
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            views.Save(arOut);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception exception13)
        {
            e = exception13;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetProcessDefinitionViews", e);

            string[] anAND = new string[1];
            anAND[0] = Module1.GetErrorMessage(e);
            K2Server.GetLogger().LogMessage("EvlaRix.GetProcessDefinitionViews", 1, anAND);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Lists the views of a process instance. The rights rule is Admin, View or ViewPart, without
    /// the participation check that ViewProcessInstance applies.
    /// </summary>
    public static void GetProcessInstanceViews(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        ClientConnection ocon0;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            RightsList list = null;
            string[] s = null;
            SourceCode.Workflow.Client.ViewList views;
            int p = ar.GetInt32();
            int v;

            // Here the instance id is mapped to its process set id through K2Sql, while
            // ViewProcessInstance uses the interface for the same step.
            v = K2Sql.GetPSIDFromPIID(p);
            ocon0.m_User.GetAllRights();
            list = ocon0.m_User.m_RightsList;

            if (((list.HasAdminRights(v)) == false) && ((list.HasViewRights(v)) == false) && ((list.HasViewPartRights(v)) == false))
            {
                s = new string[1];
                s[0] = ocon0.m_User.FQN;
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.GetProcessInstanceViews", 28023, s);
            }

            views = K2Sql.GetProcInstViews(p);
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            views.Save(arOut);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception exception14)
        {
            e = exception14;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetProcessInstanceViews", e);

            string[] anAND = new string[1];
            anAND[0] = Module1.GetErrorMessage(e);
            K2Server.GetLogger().LogMessage("EvlaRix.GetProcessInstanceViews", 1, anAND);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Lists the process sets visible to the caller for a rights filter. The reply has no version
    /// header: it is a count followed by each process.
    /// </summary>
    public static void GetProcesses(object ocon, ArchiveX ar)
    {
        List<SourceCode.Workflow.Client.Process> procSetsMy;
        ProcRights flags;
        ArchiveX arOut;
        ClientConnection ocon0;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;

        try
        {
            flags = (ProcRights)ar.GetInt16();
            // The caller is identified by name and label here, not by identity id as in
            // GetProcess.
            procSetsMy = K2Sql.GetProcSets(ocon0.m_User.Name, ocon0.m_User.UserLabel, flags);
            arOut = new ArchiveX();
            arOut.AddInt32(procSetsMy.Count);

            foreach (SourceCode.Workflow.Client.Process process in procSetsMy)
            {
                process.Save(arOut);
            }

            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetProcesses", e);

            string[] anAND = new string[1];
            anAND[0] = Module1.GetErrorMessage(e);
            K2Server.GetLogger().LogMessage("EvlaRix.GetProcesses", 1, anAND);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Retries failed items of an instance without changing code. A non-zero worklist id retries
    /// that one error; 0 retries every error K2Sql lists for the instance.
    /// </summary>
    public static void RetryError(object ocon, ArchiveX ar)
    {
        int intCounter;
        int procInstID, wlid;
        ArrayList errors;
        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            wlid = ar.GetInt32();
            procInstID = ar.GetInt32();

            if ((wlid != 0))
            {
                RepairSingleError(wlid, procInstID, 0, ocon0.m_User.FQN);
            }
            else
            {
                errors = K2Sql.GetErrors(procInstID);
                // The error list is flat pairs of worklist id and instance id, so the counter
                // moves by 2 per pass. For example, [7, 100, 9, 100] retries (7, 100) and then (9,
                // 100).
                for (intCounter = 0; (intCounter < errors.Count); )
                {
                    wlid = (int)errors[intCounter++];
                    procInstID = (int)errors[intCounter++];
                    RepairSingleError(wlid, procInstID, 0, ocon0.m_User.FQN);
                }
            }
            ocon0.Send();
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.RetryError", e);
        }
    }

    /// <summary>
    /// Retries errors against a chosen process version. The requested set id is clamped to the
    /// latest, other nodes are told to drop that process from their caches, and the same
    /// single-or-all retry as RetryError follows.
    /// </summary>
    public static void RetryErrorSpecificVersion(object ocon, ArchiveX ar)
    {
        int intCounter;
        ArchiveX arOut = null;
        int procInstID, wlid, procSetID;
        ClientConnection ocon0;
        ArrayList errors = null;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            wlid = ar.GetInt32();
            procInstID = ar.GetInt32();
            procSetID = ar.GetInt32();

            // Values of 0 or below, or above the latest, are replaced by the latest. With latest
            // 7, a request for 0 or 9 becomes 7 and 5 stays 5.
            int latestVer = K2SqlShared.GetProcIDLatest(procInstID);
            if (procSetID <= 0 || procSetID > latestVer)
                procSetID = latestVer;

            // The cluster message uses archive version 13 with RemoveProcess and the set id, so
            // other nodes reload that process.
            if ((K2Cluster.m_Cluster == true))
            {
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)13);
                arOut.AddInt32((int)ClusterMsg.RemoveProcess);
                arOut.AddInt32(procSetID);
                arOut.Update();

                K2Cluster.BroadcastDBMessage(arOut);
            }

            if ((wlid != 0))
            {
                RepairSingleError(wlid, procInstID, procSetID, ocon0.m_User.FQN);
            }
            else
            {
                errors = K2Sql.GetErrors(procInstID);
                for (intCounter = 0; (intCounter < errors.Count); )
                {
                    wlid = (int)errors[intCounter++];
                    procInstID = (int)errors[intCounter++];
                    RepairSingleError(wlid, procInstID, procSetID, ocon0.m_User.FQN);
                }
            }
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.RetryError", e);
        }
    }

    /// <summary>
    /// Applies repaired code to an instance's process. K2Sql.RepairCode returns the new process id,
    /// which is evicted from the local cache and broadcast as removed on a cluster. The errors are
    /// then retried against it like RetryError.
    /// </summary>
    public static void RepairError(object ocon, ArchiveX ar)
    {
        ArchiveX arOut = null;
        int intCounter;
        int procInstID, wlid, procSetID;
        ClientConnection ocon0;
        ArrayList errors = null;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            wlid = ar.GetInt32();

            procInstID = ar.GetInt32();

            string proc = ar.GetString();

            procSetID = K2Sql.RepairCode(procInstID, proc);

            // The local cache entry is removed before the retries, so they load the repaired
            // process.
            K2Sql.RemoveProcess(procSetID, true);

            if ((K2Cluster.m_Cluster == true))
            {
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)13);
                arOut.AddInt32((int)ClusterMsg.RemoveProcess);
                arOut.AddInt32(procSetID);
                arOut.Update();

                K2Cluster.BroadcastDBMessage(arOut);
            }

            if ((wlid != 0))
            {
                RepairSingleError(wlid, procInstID, procSetID, ocon0.m_User.FQN);
            }
            else
            {
                errors = K2Sql.GetErrors(procInstID);
                for (intCounter = 0; (intCounter < errors.Count); )
                {
                    wlid = (int)errors[intCounter++];
                    procInstID = (int)errors[intCounter++];
                    RepairSingleError(wlid, procInstID, procSetID, ocon0.m_User.FQN);
                }
            }
            ocon0.Send();
        }
        catch (Exception exception13)
        {
            e = exception13;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.RepairError", e);
        }
    }

    /// <summary>
    /// Saves process rights from an archive without a client connection, for example from another
    /// server path. It reads an optional type string, an optional total-save flag and a rights
    /// type. K2Sql fills ids with every FQN it touched, and each of those gets its user and group
    /// rights refreshed. On a cluster they are broadcast as user or group rights. Errors are logged
    /// and rethrown.
    /// </summary>
    public static bool SaveRights(ArchiveX ar)
    {
        ArchiveX arOut;
        IDictionaryEnumerator rightsEnumerator;
        Hashtable ids = null;
        byte type;
        bool totalSave;
        string FQN = null;
        arOut = null;
        Exception e = null;
        string FQNs = null;

        try
        {
            string xmlType = "unknown";
            // Version 24 and later carry an XML type string that is read only to advance past it.
            if (ar.GetVersion() >= 24)
            {
                xmlType = ar.GetString();
            }

            ids = new Hashtable();
            // Version 16 and later send an explicit total-save flag; older ones are treated as
            // total saves.
            if (ar.Version >= 16)
            {
                totalSave = ar.GetBool();
            }
            else
            {
                totalSave = true;
            }

            type = ar.GetByte();
            // Both arguments are passed by ref: K2Sql reads the archive onward and fills ids with
            // the affected FQNs as keys.
            K2Sql.SaveProcRights(type, ref ar, ref ids, totalSave);

            rightsEnumerator = ids.GetEnumerator();

            // Each FQN is refreshed as both user and group, since the key alone does not say which
            // it is.
            while ((rightsEnumerator.MoveNext()))
            {
                FQN = (string)rightsEnumerator.Key;
                K2UserRights.RefreshUserRights(FQN);
                K2GroupRights.RefreshGroupRights(FQN);
            }

            if (((K2Cluster.m_Cluster == true) && (ids.Count != 0)))
            {
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)13);
                // Types 0 and 2 send UpdateUserRights, and any other type sends UpdateGroupRights,
                // followed by every affected FQN.
                switch (type)
                {
                    case 0:
                    case 2:
                        {
                            arOut.AddInt32((int)ClusterMsg.UpdateUserRights);
                            break;
                        }
                    default:
                        {
                            arOut.AddInt32((int)ClusterMsg.UpdateGroupRights);
                            break;
                        }
                }
                rightsEnumerator = ids.GetEnumerator();
                while (rightsEnumerator.MoveNext())
                {
                    FQNs = (string)rightsEnumerator.Key;
                    arOut.AddString(FQNs);
                }

                arOut.Update();
                K2Cluster.BroadcastDBMessage(arOut);
            }
            // Async items are checked afterwards, as changed rights can affect waiting work.
            K2Async.Check(DateTime.Now);
            return true;
        }
        catch (Exception e1)
        {
            e = e1;
            K2Server.RaiseException("EvlaRix.SaveRights", e);
            throw;
        }
    }
    /// <summary>
    /// Client version of SaveRights, without the type string prefix. It answers with an empty
    /// success or the error text instead of rethrowing. It does not check the caller's rights
    /// itself.
    /// </summary>
    public static void SaveRights(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        IDictionaryEnumerator rightsEnumerator;
        Hashtable ids = null;
        byte type;
        bool totalSave;
        string FQN = null;
        arOut = null;
        ClientConnection ocon0;
        string FQNs = null;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            ids = new Hashtable();
            if (ar.Version >= 16)
            {
                totalSave = ar.GetBool();
            }
            else
            {
                totalSave = true;
            }

            type = ar.GetByte();
            K2Sql.SaveProcRights(type, ref ar, ref ids, totalSave);

            rightsEnumerator = ids.GetEnumerator();

            while ((rightsEnumerator.MoveNext()))
            {
                FQN = (string)rightsEnumerator.Key;
                K2UserRights.RefreshUserRights(FQN);
                K2GroupRights.RefreshGroupRights(FQN);
            }

            if (((K2Cluster.m_Cluster == true) && (ids.Count != 0)))
            {
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)13);
                switch (type)
                {
                    case 0:
                    case 2:
                        {
                            arOut.AddInt32((int)ClusterMsg.UpdateUserRights);
                            break;
                        }
                    default:
                        {
                            arOut.AddInt32((int)ClusterMsg.UpdateGroupRights);
                            break;
                        }
                }
                rightsEnumerator = ids.GetEnumerator();
                while (rightsEnumerator.MoveNext())
                {
                    FQNs = (string)rightsEnumerator.Key;
                    arOut.AddString(FQNs);
                }

                arOut.Update();
                K2Cluster.BroadcastDBMessage(arOut);
            }
            K2Async.Check(DateTime.Now);
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.SaveRights", e);
        }
    }

    /// <summary>
    /// Turns anonymous sign-on on or off for the whole server; only server admins may do this.
    /// AuthConStr reads the flag on each anonymous sign-on.
    /// </summary>
    public static void SaveAnonymous(object ocon, ArchiveX ar)
    {
        Exception e = null;
        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            if ((VerifyAdminUser(ocon0.m_User) == false))
            {
                string[] anAND = new string[2];
                anAND[0] = ocon0.m_User.FQN;
                anAND[1] = "SaveAnonymous";
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.SaveAnonymous", 28088, anAND);
            }

            // The flag changes only in memory, and nothing here stores it in the database.
            K2Server.m_Anonymous = ar.GetBool();
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.SaveAnonymous", e);
        }
    }

    /// <summary>
    /// Runs a process escalation that has come due. The instance is locked through K2Sql. When it
    /// is missing, the item is removed; when another server owns it, the item is reset for that
    /// server. Instances in status 0, Stopped, Deleted, Completed or Terminated are refused with a
    /// resource message. Otherwise the escalation state is queued with the item marked for removal,
    /// and the instance is saved and run. The lock is released with true on failure and with false
    /// otherwise.
    /// </summary>
    public static void ExecProcessEscalation(K2AsyncItem A_0)
    {
        ProcessEscalationInstance procEsc = null;
        ProcessInstance procInst;
        ProcInstLockSession serverLock;
        Exception e = null;

        e = null;
        serverLock = null;
        try
        {
            serverLock = K2Sql.LoadProcInst(A_0.m_ProcInstID);

            // Only a negative ServerId with no locked item counts as missing. A negative id that
            // still has an item goes on to the checks.
            if (serverLock.ServerId < 0 && serverLock.LockedItem == null)
            {
                using (serverLock)
                {
                    serverLock = null;
                }
                K2Sql.RemoveAsyncItem(A_0.m_ID);
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.ExecProcessEscalation", 28012);
            }
            else if (serverLock.ServerId > 0)
            {
                using (serverLock)
                {
                    serverLock = null;
                }

                // Resetting the item leaves it for the owning server to pick up; no message is
                // forwarded.
                K2Sql.ResetAsyncItem(A_0.m_ID);
                return;
            }

            procInst = (ProcessInstance)serverLock.LockedItem;

            // Each refusal throws, so the catch reports it and unlocks with true; the item is
            // neither removed nor reset.
            if ((int)procInst.Status == 0)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIError");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Stopped)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIStopped");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Deleted)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIDeleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Completed)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PICompleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Terminated)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PITerminated");
                throw new Exception(anAND[0]);
            }

            // The escalation instance is looked up by the item's id and queued as a
            // ProcessEscalation state, so the run processes it.
            procEsc = procInst.m_ProcEscInsts.Find(A_0.m_ItemID);
            procInst.EnqueueState(new K2StateItem(SourceCode.KO.State.ProcessEscalation, procEsc, A_0.m_ItemID));
            procInst._RemoveAsyncItems.Add(A_0);

            // Status is set to Running and saved before Run, so an interrupted run leaves a
            // Running record to resume.
            procInst.SetStatus(ProcInstStatus.Running);
            procInst.Save();
            procInst.Run();
        }
        catch (Exception exception1)
        {
            e = exception1;
            K2Server.RaiseException("EvlaRix.ExecProcessEscalation", e);

            // After a failure the lock is released with true and cleared, so the finally block
            // does not unlock it again.
            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(true);
                serverLock = null;
            }
        }
        finally
        {
            // Normal path: the lock is released with false once Run returns.
            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(false);
            }
        }

    }

    /// <summary>
    /// Runs an activity escalation in the same way as ExecProcessEscalation. Two points differ: any
    /// negative ServerId counts as missing, and the state is added directly to _State instead of
    /// through EnqueueState.
    /// </summary>
    public static void ExecActivityEscalation(K2AsyncItem A_0)
    {
        ActivityEscalationInstance actEsc = null;
        ProcessInstance procInst;
        ProcInstLockSession serverLock;
        Exception e = null;

        e = null;
        serverLock = null;
        try
        {
            serverLock = K2Sql.LoadProcInst(A_0.m_ProcInstID);

            if (serverLock.ServerId < 0)
            {
                using (serverLock)
                {
                    serverLock = null;
                }

                K2Sql.RemoveAsyncItem(A_0.m_ID);
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.ExecActivityEscalation", 28012);
            }
            else if (serverLock.ServerId > 0)
            {
                using (serverLock)
                {
                    serverLock = null;
                }

                K2Sql.ResetAsyncItem(A_0.m_ID);
                return;
            }

            procInst = (ProcessInstance)serverLock.LockedItem;

            if ((int)procInst.Status == 0)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIError");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Stopped)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIStopped");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Deleted)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIDeleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Completed)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PICompleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Terminated)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PITerminated");
                throw new Exception(anAND[0]);
            }

            actEsc = procInst.m_ActEscInsts.Find(A_0.m_ItemID);

            // The state is appended to _State directly, where the process and event variants call
            // EnqueueState.
            procInst._State.Add(new K2StateItem(SourceCode.KO.State.ActivityEscalation, actEsc, A_0.m_ItemID));
            procInst._RemoveAsyncItems.Add(A_0);
            procInst.SetStatus(ProcInstStatus.Running);
            procInst.Save();
            procInst.Run();
        }
        catch (Exception exception1)
        {
            e = exception1;
            K2Server.RaiseException("EvlaRix.ExecActivityEscalation", e);

            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(true);
                serverLock = null;
            }
        }
        finally
        {
            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(false);
            }
        }
    }

    /// <summary>
    /// Runs an event escalation like ExecProcessEscalation, treating any negative ServerId as
    /// missing.
    /// </summary>
    public static void ExecEventEscalation(K2AsyncItem A_0)
    {
        EventEscalationInstance eventEsc = null;
        ProcessInstance procInst;
        ProcInstLockSession serverLock;
        Exception e = null;

        e = null;
        serverLock = null;
        try
        {
            serverLock = K2Sql.LoadProcInst(A_0.m_ProcInstID);
            if (serverLock.ServerId < 0)
            {
                using (serverLock)
                {
                    serverLock = null;
                }

                K2Sql.RemoveAsyncItem(A_0.m_ID);
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.ExecEventEscalation", 28012);
            }
            else if (serverLock.ServerId > 0)
            {
                // Here the item is reset before the session is disposed; the other variants
                // dispose it first.
                K2Sql.ResetAsyncItem(A_0.m_ID);
                using (serverLock)
                {
                    serverLock = null;
                }
                return;
            }

            procInst = (ProcessInstance)serverLock.LockedItem;

            if ((int)procInst.Status == 0)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIError");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Stopped)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIStopped");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Deleted)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIDeleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Completed)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PICompleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Terminated)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PITerminated");
                throw new Exception(anAND[0]);
            }

            eventEsc = procInst.m_EventEscInsts.Find(A_0.m_ItemID);
            procInst.EnqueueState(new K2StateItem(SourceCode.KO.State.EventEscalation, eventEsc, A_0.m_ItemID));
            procInst._RemoveAsyncItems.Add(A_0);
            procInst.SetStatus(ProcInstStatus.Running);
            procInst.Save();
            procInst.Run();
        }
        catch (Exception exception1)
        {
            e = exception1;
            K2Server.RaiseException("EvlaRix.ExecEventEscalation", e);

            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(true);
                serverLock = null;
            }
        }
        finally
        {
            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(false);
            }
        }
    }

    /// <summary>
    /// Starts an activity whose start time has come, from an async item. After the usual lock and
    /// status checks, only an activity still Waiting is executed. Otherwise the item is removed.
    /// </summary>
    public static void ExecStartAct(K2AsyncItem A_0)
    {
        ProcessInstance procInst;
        ActivityInstance actInst = null;
        ProcInstLockSession serverLock;
        Exception e = null;

        e = null;
        serverLock = null;
        try
        {
            serverLock = K2Sql.LoadProcInst(A_0.m_ProcInstID);

            if (serverLock.ServerId < 0 && serverLock.LockedItem == null)
            {
                using (serverLock)
                {
                    serverLock = null;
                }

                K2Sql.RemoveAsyncItem(A_0.m_ID);
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.ExecStartAct", 28012);
            }
            else if (serverLock.ServerId > 0)
            {
                using (serverLock)
                {
                    serverLock = null;
                }

                K2Sql.ResetAsyncItem(A_0.m_ID);
                return;
            }

            procInst = (ProcessInstance)serverLock.LockedItem;

            if ((int)procInst.Status == 0)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIError");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Stopped)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIStopped");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Deleted)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PIDeleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Completed)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PICompleted");
                throw new Exception(anAND[0]);
            }

            if (procInst.Status == ProcInstStatus.Terminated)
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PITerminated");
                throw new Exception(anAND[0]);
            }

            actInst = procInst.m_ActInsts.Find(A_0.m_ItemID);
            // An activity that is no longer Waiting, or is unknown, has nothing to start, so the
            // item is just removed.
            if ((actInst != null && actInst.m_Status == ActInstStatus.Waiting))
            {
                actInst.ExecActivity();

                // If ExecActivity put the instance into status 0, the error is saved and the
                // instance is not run further.
                if ((int)procInst.m_Status == 0)
                {
                    procInst.SaveError();
                }
                else
                {
                    actInst.SetStatus(ActInstStatus.Active);
                    // Starting the activity lowers the open-item count by 1, then the instance is
                    // saved and run with the item marked for removal.
                    procInst.AddOpenItems(-1);
                    procInst._RemoveAsyncItems.Add(A_0);
                    procInst.SetStatus(ProcInstStatus.Running);
                    procInst.Save();
                    procInst.Run();
                }
            }
            else
            {
                K2Sql.RemoveAsyncItem(A_0.m_ID);
            }
        }
        catch (Exception exception3)
        {
            e = exception3;

            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(true);
                serverLock = null;
            }

            K2Server.RaiseException("EvlaRix.ExecStartAct", e);
        }
        finally
        {
            if (serverLock != null && serverLock.IsLocked)
            {
                serverLock.Unlock(false);
            }
        }
    }

    /// <summary>
    /// Sets the refresh interval of a destination queue, with a minimum of 5.
    /// </summary>
    public static void SaveDestQueue(object ocon, ArchiveX ar)
    {
        SourceCode.KO.DestQueue dq;
        string[] s;
        int interval, id;
        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            id = ar.GetInt32();
            interval = ar.GetInt32();
            dq = K2Sql.GetDestQueue(id);
            if ((dq == null))
            {
                s = new string[1];
                int intTest = id;
                s[0] = intTest.ToString();
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.SaveDestQueue", 24125, s);
            }

            int interval1;
            // Values below 5 are raised to 5: 3 becomes 5, while 10 stays 10.
            if (5 <= interval)
            {
                interval1 = interval;
            }
            else
            {
                interval1 = 5;
            }

            dq.m_Interval = interval1;
            K2Sql.SaveDestQueueInterval(dq);
            ocon0.Send();
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.SaveDestQueue", e);
        }
    }

    /// <summary>
    /// Marks a destination queue for manual refresh in the database and in the cache, then checks
    /// the queues at once.
    /// </summary>
    public static void RefreshDestQueue(object ocon, ArchiveX ar)
    {
        SourceCode.KO.DestQueue m;
        int id;
        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            id = ar.GetInt32();
            K2Sql.RefreshDestQueue(id);
            m = K2DestQueue.GetDestQueue(id);
            if ((m != null))
            {
                // A queue that is not cached is only refreshed in the database.
                m.m_ManualRefresh = true;
            }

            K2DestQueue.Check(DateTime.Now);
            ocon0.Send();
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.RefreshDestQueue", e);
        }
    }

    /// <summary>
    /// Restarts a stopped instance. The lock is routed as in the other handlers, the instance must
    /// be Stopped, and it is audited, saved as Running and queued with its lock on the worker pool.
    /// </summary>
    public static void StartStoppedProcessInstance(object ocon, ArchiveX ar)
    {
        ProcInstLockSession pilsObj = null;

        ProcessInstance procInst;
        ClientConnection ocon0;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        pilsObj = null;

        try
        {
            pilsObj = K2Sql.LoadProcInst(ar.GetInt32());

            // Only a negative ServerId with no locked item is rejected as not found (28012).
            if (pilsObj.ServerId < 0 && pilsObj.LockedItem == null)
            {
                using (pilsObj)
                {
                    pilsObj = null;
                }
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.StartStoppedProcessInstance", 28012);
            }
            else if (pilsObj.ServerId > 0)
            {
                K2Cluster.ForwardMessage(ocon0, pilsObj.ServerId, ar, ocon0.m_User.FQN);
                using (pilsObj)
                {
                    pilsObj = null;
                }
                return;
            }

            procInst = (ProcessInstance)pilsObj.LockedItem;

            // Any status other than Stopped is refused with message 28024.
            if (procInst.m_Status != ProcInstStatus.Stopped)
            {
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.StartStoppedProcessInstance", 28024);
            }

            procInst.SetAuditInfo(ocon0.m_User.FQN, Global.m_RM.GetString("ProcReset"));

            procInst.SetStatus(ProcInstStatus.Running);
            procInst.AddProcAudit(Global.m_RM.GetString("ProcReStarted"));
            procInst.Save();
            // The worker now owns the lock, so the local is cleared to stop the finally block from
            // unlocking it.
            K2Server.m_WorkerThreadPool.QueueUserWorkItem(new WaitCallback(RunLoadedProcess), pilsObj);
            pilsObj = null;

            ocon0.Send();
            // Async items are checked after the reply is sent, as the restarted instance may have
            // due items.
            K2Async.Check(DateTime.Now);
        }
        catch (Exception exception1)
        {
            e = exception1;

            if (pilsObj != null && pilsObj.IsLocked)
            {
                pilsObj.Unlock(true);
                pilsObj = null;
            }

            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.StartStoppedProcessInstance", e);
        }
        finally
        {
            if (pilsObj != null && pilsObj.IsLocked)
            {
                pilsObj.Unlock(false);
            }
        }

    }

    /// <summary>
    /// Stops an instance for the caller by id, through StopProcessInstanceInternal.
    /// </summary>
    public static void StopProcessInstance(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        ocon0 = (ClientConnection)ocon;

        Exception exception = null;

        try
        {
            StopProcessInstanceInternal(ar.GetInt32(), ocon0.m_User.FQN);
            ocon0.Send();
        }
        catch (Exception ex)
        {
            exception = ex;
            ocon0.SendError(Module1.GetErrorMessage(exception));

            K2Server.RaiseException("EvlaRix.StopProcessInstance", exception);
        }
    }

    /// <summary>
    /// Stops an instance wherever it lives. If it is cached here, it is stopped through that
    /// object; if the database says no server owns it (server id 0), it is stopped here by id;
    /// otherwise the request goes to the owning server.
    /// </summary>
    public static void StopProcessInstanceInternal(int piid, string fqn)
    {
        int serverId;

        // The cache is checked first, so an instance loaded here is stopped without a database
        // call.
        ProcessInstance procCached = K2Server.m_ProcInstManager.GetCachedProcInst(piid);

        if (procCached != null)
        {
            StopProcessInstanceByLock(procCached);
            return;
        }

        serverId = K2SQLNewInt.GetProcInstServerId(piid);

        if (serverId == 0)
        {
            StopProcessInstanceByLock(piid);
            return;
        }

        // A non-zero server id sends the stop to that server with the caller's FQN.
        BroadcastStopProcessInstance(serverId, piid, fqn);
    }

    /// <summary>
    /// Sends a StopProcessInstance cluster message, archive version 40, with the instance id and
    /// user FQN, to one server. Despite the name, it is not sent to every node.
    /// </summary>
    public static void BroadcastStopProcessInstance(int serverId, int piid, string fqn)
    {
        ArchiveX arLock = null;

        try
        {
            arLock = new ArchiveX();
            arLock.AddVersion((sbyte)40);
            arLock.AddInt32((int)ClusterMsg.StopProcessInstance);
            arLock.AddInt32(piid);
            arLock.AddString(fqn);
            arLock.Update();

            K2Cluster.ForwardDBMessage(serverId, arLock);
        }
        finally
        {
            if (arLock != null)
            {
                arLock.Dispose();
            }
        }
    }

    /// <summary>
    /// Terminates an instance with a reason. The lock is routed as in the other handlers. Pending
    /// async items are skipped, Terminate is called, and the instance is saved as Running and run
    /// so the engine carries out the termination. A null payload is the success reply.
    /// </summary>
    public static void TerminateProcessInstance(object ocon, ArchiveX ar)
    {
        IWorkflowClientConnection ocon0;
        ocon0 = (IWorkflowClientConnection)ocon;

        ProcInstLockSession ls = null;
        ProcessInstance procInst;
        Exception e = null;

        try
        {
            int iOut = ar.GetInt32();
            string strReason = ar.GetString();

            procInst = null;

            ls = K2Sql.LoadProcInst(iOut);
            if (ls.ServerId < 0 && ls.LockedItem == null)
            {
                using (ls)
                {
                    ls = null;
                }

                K2Server.GetLogger().ThrowLogMessage("EvlaRix.TerminateProcessInstance", 28012);
            }
            else if (ls.ServerId > 0)
            {
                K2Cluster.ForwardMessage(ocon0, ls.ServerId, ar, ocon0.m_User.FQN);

                using (ls)
                {
                    ls = null;
                }
                return;
            }

            procInst = (ProcessInstance)ls.LockedItem;
            if (((procInst != null)))
            {
                // Async items for the instance are skipped first, so escalations or timers do not
                // fire during termination.
                K2Async.SkipItem(iOut);
                procInst.Terminate(strReason);
                // Status is set back to Running so that Run processes the termination state
                // Terminate queued.
                procInst.SetStatus(ProcInstStatus.Running);
                procInst.Save();
                procInst.SetAuditInfo(ocon0.m_User.FQN, "TerminateProcessInstance");
                procInst.Run();

                if (ls != null && ls.IsLocked)
                {
                    ls.Unlock(false);
                    ls = null;
                }
            }

            ocon0.Send(null);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));

            if (ls != null && ls.IsLocked)
            {
                ls.Unlock(true);
            }

            K2Server.RaiseException("EvlaRix.TerminateProcessInstance", e);
        }
    }

    /// <summary>
    /// Deletes an instance through K2Sql after locking it or forwarding the request to its owner.
    /// The clientInvoked flag is passed through to K2Sql.
    /// </summary>
    public static void RemoveProcessInstance(object ocon, ArchiveX ar)
    {
        ProcInstLockSession ls = null;
        ClientConnection ocon0 = (ClientConnection)ocon;

        Exception e = null;

        try
        {
            int iOut = ar.GetInt32();
            bool clientInvoked = ar.GetBool();
            ProcessInstance procInst = null;

            ls = K2Sql.LoadProcInst(iOut);
            if (ls.ServerId < 0 && ls.LockedItem == null)
            {
                using (ls)
                {
                    ls = null;
                }

                K2Server.GetLogger().ThrowLogMessage("EvlaRix.RemoveProcessInstance", 28012);
            }
            else if (ls.ServerId > 0)
            {
                K2Cluster.ForwardMessage(ocon0, ls.ServerId, ar, ocon0.m_User.FQN);

                using (ls)
                {
                    ls = null;
                }

                return;
            }

            procInst = (ProcessInstance)ls.LockedItem;

            // A return of 1 means K2Sql found no instance and is reported with the "PINotFound"
            // text.
            if (((K2Sql.RemoveProcInst(iOut, clientInvoked, ocon0.m_User.FQN)) == 1))
            {
                string[] anAND = new string[1];
                anAND[0] = Global.m_RM.GetString("PINotFound");
                throw new Exception(anAND[0]);
            }

            if (ls != null && ls.IsLocked)
            {
                ls.Unlock(false);
                ls = null;
            }

            // The IPC queue is checked after removal, as the instance may have had pending IPC
            // work.
            K2IPC.Check(DateTime.Now);
            ocon0.Send();
        }
        catch (Exception exception1)
        {
            e = exception1;
            ocon0.SendError(Module1.GetErrorMessage(e));

            if (ls != null && ls.IsLocked)
            {
                ls.Unlock(true);
            }

            K2Server.RaiseException("EvlaRix.RemoveProcessInstance", e);
        }
    }

    /// <summary>
    /// Deletes every instance of a process name and version. On a cluster, the other nodes are told
    /// first with a RemoveAllProcessInstances message, archive version 31; then local instances are
    /// stopped and the database rows deleted.
    /// </summary>
    public static void RemoveAllProcessInstances(object ocon, ArchiveX ar)
    {
        ArchiveX outCon = null;
        ClientConnection ocon0 = (ClientConnection)ocon;

        Exception e = null;

        try
        {
            string procFullName = ar.GetString();
            int version = ar.GetInt32();

            if ((K2Cluster.m_Cluster == true))
            {
                outCon = new ArchiveX();
                outCon.AddVersion((sbyte)31);
                outCon.AddInt32((int)ClusterMsg.RemoveAllProcessInstances);
                outCon.AddString(procFullName);
                outCon.AddInt32(version);
                outCon.AddString(ocon0.m_User.FQN);
                outCon.Update();

                K2Cluster.BroadcastDBMessage(outCon);
            }

            RemoveAllProcessInstancesInternal(procFullName, version, ocon0.m_User.FQN);

            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;

            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.RemoveAllProcessInstances", e);
        }
    }
    /// <summary>
    /// For each process id matching the name and version, cached instances are paused, stopped in
    /// the database and have their async items skipped. The instance rows are then deleted in one
    /// call.
    /// </summary>
    public static void RemoveAllProcessInstancesInternal(string procName, int version, string username)
    {
        ProcessInstance p;
        List<int> versions = K2Sql.GetProcVersions(procName, version);

        foreach (int i in versions)
        {
            foreach (ProcessInstance process in K2Server.m_ProcInstManager.GetCachedProcInsts(i))
            {
                if (((p = process) != null))
                {
                    // Pausing the cached instance first keeps it from running further before its
                    // stopped status is written.
                    p.Pause();
                    K2Sql.StopProcInst(p.m_ID, username);
                    K2Async.SkipItem(p.m_ID);
                }
            }
        }

        K2Sql.DeleteProcInstanceVersions(versions, procName, version);
    }

    /// <summary>
    /// Deletes a process definition from an archive without a client connection. The cluster is
    /// told first, then local instances are stopped and cached processes evicted, the versions
    /// deleted and the category entries removed. Errors are logged and rethrown.
    /// </summary>
    public static void RemoveProcessDefinition(ArchiveX ar, User user)
    {
        ArchiveX outCon = null;
        string procName;
        int version;
        Exception e = null;

        try
        {
            bool atom;
            // This archive starts with a version that is consumed before the process name, version
            // and atomic flag.
            ar.GetVersion();

            procName = ar.GetString();
            version = ar.GetInt32();
            atom = ar.GetBool();

            if ((K2Cluster.m_Cluster == true))
            {
                outCon = new ArchiveX();
                outCon.AddVersion((sbyte)19);
                outCon.AddInt32((int)ClusterMsg.RemoveProcessDefinition);
                outCon.AddString(procName);
                outCon.AddInt32(version);
                outCon.AddString(user.FQN);
                outCon.Update();

                K2Cluster.BroadcastDBMessage(outCon);
            }

            RemoveProcessDefinitionInternal(procName, version, user.FQN);

            int iOut = K2Sql.DeleteProcVersions(procName, version, atom);

            // Category data is removed only when DeleteProcVersions returns 0 or more.
            if ((iOut >= 0))
            {
                RemoveProcessCategoryData(procName);
            }
        }
        catch (Exception e1)
        {
            e = e1;
            K2Server.RaiseException("EvlaRix.RemoveProcessDefinition", e);
            throw;
        }
    }

    /// <summary>
    /// Client version of RemoveProcessDefinition, reading name, version and atomic flag directly.
    /// It answers with success or the error text.
    /// </summary>
    public static void RemoveProcessDefinition(object ocon, ArchiveX ar)
    {
        ArchiveX outCon = null;
        string procName;
        ClientConnection ocon0;
        int version;
        Exception e = null;

        ocon0 = (ClientConnection)ocon;

        try
        {
            procName = ar.GetString();
            version = ar.GetInt32();
            bool atom = ar.GetBool();

            if ((K2Cluster.m_Cluster == true))
            {
                outCon = new ArchiveX();

                outCon.AddVersion((sbyte)19);
                outCon.AddInt32((int)ClusterMsg.RemoveProcessDefinition);
                outCon.AddString(procName);
                outCon.AddInt32(version);
                outCon.AddString(ocon0.m_User.FQN);
                outCon.Update();
                K2Cluster.BroadcastDBMessage(outCon);
            }

            RemoveProcessDefinitionInternal(procName, version, ocon0.m_User.FQN);

            int iOut = K2Sql.DeleteProcVersions(procName, version, atom);

            if ((iOut >= 0))
            {
                RemoveProcessCategoryData(procName);
            }

            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.RemoveProcessDefinition", e);
        }
    }

    /// <summary>
    /// Stops and evicts every process version that matches. A negative version also removes the
    /// name's default-version entry, upper-cased, from the shared map.
    /// </summary>
    public static void RemoveProcessDefinitionInternal(string processName, int version, string userName)
    {
        ProcessInstance p;
        List<int> versionList = K2Sql.GetProcVersions(processName, version);

        // The default-version map is shared across threads, so the removal is made under a Monitor
        // lock on the map.
        if (version < 0)
        {
            Monitor.Enter(K2Sql.m_ProcVerDefault);
            try
            {
                K2Sql.m_ProcVerDefault.Remove(processName.ToUpper());
            }
            finally
            {
                Monitor.Exit(K2Sql.m_ProcVerDefault);
            }
        }

        foreach (int i in versionList)
        {
            foreach (ProcessInstance process in K2Server.m_ProcInstManager.GetCachedProcInsts(i))
            {
                if (((p = process) != null))
                {
                    p.Pause();
                    K2Sql.StopProcInst(p.m_ID, userName);
                    K2Async.SkipItem(p.m_ID);
                }
            }

            // Each process id is removed from the cache after its instances are stopped.
            K2Sql.RemoveProcess(i, true);
        }
    }

    /// <summary>
    /// Sets the execution thresholds of a process set: instance and activity limits over time
    /// windows. Admin rights come from the Everyone group, server admin or process-set admin. The
    /// values are stored, the cached processes updated, and a cluster broadcast sent.
    /// </summary>
    public static void SetProcSetThreshold(object ocon, ArchiveX ar)
    {
        int procID;
        ClientConnection ocon0;
        ProcSetThreshold kothreshold;
        string[] s;

        string[] s1;
        Exception e = null;
        bool permited;
        RightsList lGroup, lUser = null;

        s = null;
        s1 = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            procID = ar.GetInt32();
            // The id read here is used as a process set id for rights and storage.
            lGroup = K2GroupRights.GetGroupRights("Everyone");
            permited = false;

            if((lGroup != null))
            {
                permited = lGroup.HasEveryonePermission(procID, ProcRights.Admin);
            }

            if (permited == false)
            {
                ocon0.m_User.GetAllRights();
                lUser = ocon0.m_User.m_RightsList;

                // The caller passes with either server admin or process-set admin, even when the
                // Everyone group lacks Admin.
                if ((VerifyAdminUser(ocon0.m_User) == false) && lUser.HasAdminRights(procID) == false)
                {
                    s = new string[2];
                    s[0] = ocon0.m_User.FQN;
                    s[1] = "SetProcSetThreshold";
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.SetProcSetThreshold", 28088, s);
                }
            }

            // Wire order: instance limit, instance window ticks, activity limit, activity window
            // ticks. The constructor takes them in that same order.
            int procInstCountLimit = ar.GetInt32();
            long procInstCountTicks = ar.GetInt64();
            int actInstCountLimit = ar.GetInt32();
            TimeSpan actInstCountDuration = TimeSpan.FromTicks(ar.GetInt64());
            TimeSpan procInstCountDuration =
                TimeSpan.FromTicks(procInstCountTicks);

            // false marks this as a process-set threshold and not the server default, so later
            // server-wide changes skip it.
            kothreshold =
                new ProcSetThreshold
                    (procInstCountLimit, procInstCountDuration, actInstCountLimit, actInstCountDuration, false);

            // A failed store is raised as message 28089 with the id, before the cache is touched.
            if ((K2SQLNewInt.SetProcSetThreshold(procID, kothreshold) == false))
            {
                s1 = new string[1];
                int intTest = procID;
                s1[0] = intTest.ToString();
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.SetProcSetThreshold", 28089, s1);
            }

            UpdateProcThresholdCache(procID, kothreshold);

            if ((K2Cluster.m_Cluster == true))
            {
                BroadcastProcSetThresholdChange(procID, kothreshold);
            }

            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;

            ocon0.SendError(Module1.GetErrorMessage(e));

            K2Server.RaiseException("EvlaRix.SetProcSetThreshold", e);
        }
    }

    /// <summary>
    /// Returns the thresholds of a process set under the same rights rule as SetProcSetThreshold.
    /// When none is stored, the server defaults are sent with the server-default flag false.
    /// </summary>
    public static void GetProcSetThreshold(object ocon, ArchiveX ar)
    {
        ArchiveX outCon;
        int procID;
        ClientConnection ocon0;
        ProcSetThreshold kothreshold;
        string[] s;

        Exception e = null;
        bool permited;
        RightsList lGroup, lUser = null;

        s = null;
        kothreshold = null;
        ocon0 = (ClientConnection)ocon;

        outCon = null;

        try
        {
            procID = ar.GetInt32();
            lGroup = K2GroupRights.GetGroupRights("Everyone");
            permited = false;

            if((lGroup != null))
            {
                permited = lGroup.HasEveryonePermission(procID, ProcRights.Admin);
            }

            if (permited == false)
            {
                ocon0.m_User.GetAllRights();
                lUser = ocon0.m_User.m_RightsList;

                if ((VerifyAdminUser(ocon0.m_User) == false) && lUser.HasAdminRights(procID) == false)
                {
                    s = new string[2];
                    s[0] = ocon0.m_User.FQN;
                    s[1] = "GetProcSetThreshold";
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.GetProcSetThreshold", 28088, s);
                }
            }

            kothreshold = (ProcSetThreshold)K2SQLNewInt.GetProcSetThreshold(procID);

            if ((kothreshold == null))
            {
                kothreshold = new ProcSetThreshold(K2Server.m_DefaultProcInstCount, K2Server.m_DefaultProcInstTimespan,
                                                    K2Server.m_DefaultActInstCount, K2Server.m_DefaultActInstTimespan,
                                                  false);
            }

            // send the result back
            outCon = new ArchiveX();
            outCon.AddVersion(ocon0.m_Version);
            kothreshold.Save(outCon);
            outCon.Update();
            ocon0.Send(outCon);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetProcSetThreshold", e);
        }
        finally
        {
            if (outCon != null)
            {
                outCon.Dispose();
            }
        }
    }

    /// <summary>
    /// Clears a process set's own thresholds, so it goes back to the server defaults. The cache and
    /// cluster get the defaults with the server-default flag true, so later server-wide changes
    /// reach the process set again.
    /// </summary>
    public static void ClearProcSetThreshold(object ocon, ArchiveX ar)
    {
        int procID;
        ClientConnection ocon0;
        ProcSetThreshold kothreshold;
        string[] s;

        Exception e = null;
        bool permited;
        RightsList lGroup, lUser = null;

        s = null;
        kothreshold = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            procID = ar.GetInt32();
            lGroup = K2GroupRights.GetGroupRights("Everyone");
            permited = false;

            if((lGroup != null))
            {
                permited = lGroup.HasEveryonePermission(procID, ProcRights.Admin);
            }

            if (permited == false)
            {
                ocon0.m_User.GetAllRights();
                lUser = ocon0.m_User.m_RightsList;

                if ((VerifyAdminUser(ocon0.m_User) == false) && lUser.HasAdminRights(procID) == false)
                {
                    s = new string[2];
                    s[0] = ocon0.m_User.FQN;
                    s[1] = "ClearProcSetThreshold";
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.ClearProcSetThreshold", 28088, s);
                }
            }

            K2SQLNewInt.ClearProcSetThreshold(procID);
            // true marks the cached thresholds as server defaults, which UpdateProcThresholdCache
            // with id 0 looks for.
            kothreshold = new ProcSetThreshold(K2Server.m_DefaultProcInstCount, K2Server.m_DefaultProcInstTimespan,
                                                K2Server.m_DefaultActInstCount, K2Server.m_DefaultActInstTimespan,
                                              true);
            UpdateProcThresholdCache(procID, kothreshold);

            if ((K2Cluster.m_Cluster == true))
            {
                BroadcastProcSetThresholdChange(procID, kothreshold);
            }
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.ClearProcSetThreshold", e);
        }
    }

    /// <summary>
    /// Puts new thresholds on cached processes and restarts their counting windows. With psid 0 it
    /// updates every cached process whose thresholds are still server defaults; otherwise every
    /// cached process of that set. A null threshold throws.
    /// </summary>
    public static void UpdateProcThresholdCache(int psid, ProcSetThreshold threshold)
    {
        if (threshold == null)
            throw new ArgumentOutOfRangeException("threshold");

        List<SourceCode.KO.Process> procs;

        // Server-wide updates pick only processes flagged ServerDefault, so process sets with
        // their own thresholds keep them.
        if (psid == 0)
        {
            procs = new List<SourceCode.KO.Process>();

            foreach (SourceCode.KO.Process proc in K2Server.m_ProcManager.GetCachedProcesses())
            {
                if (proc.ExecutionThreshold.ServerDefault == true)
                {
                    procs.Add(proc);
                }
            }
        }
        else
        {
            procs = K2Server.m_ProcManager.GetCachedProcesses(psid);
        }

        foreach (SourceCode.KO.Process proc in procs)
        {
            try
            {
                // A process disposed during the loop throws ObjectDisposedException, which is
                // ignored so the rest are still updated.
                if (proc != null)
                {
                    byte serverDefault;

                    // The new threshold's server-default flag follows psid: true for server-wide
                    // updates, false for a single set.
                    if ((psid == 0))
                    {
                        serverDefault = 1;
                    }
                    else
                    {
                        serverDefault = 0;
                    }

                    TimeSpan actInstCountDuration = threshold.ActInstCountDuration;

                    TimeSpan procInstCountDuration = threshold.ProcInstCountDuration;

                    proc.m_ExecutionThreshold =
                        new ProcSetThreshold
                            (threshold.ProcInstCountLimit, procInstCountDuration, threshold.ActInstCountLimit,
                            actInstCountDuration, (serverDefault != 0));
                    // The instance counter goes back to 0 and the window starts now, so the new
                    // limits count from this moment.
                    proc.m_ProcInstThresholdCounter = 0;

                    DateTime dtNow = DateTime.Now;
                    proc.m_ProcInstThresholdStartDate = dtNow;
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
    /// <summary>
    /// Sends a process set's new thresholds to every node as UpdateProcThreshold, archive version
    /// 40. The durations are sent as ticks, in the same field order SetProcSetThreshold reads.
    /// </summary>
    public static void BroadcastProcSetThresholdChange(int psid, ProcSetThreshold threshold)
    {
        if (threshold == null)
            throw new ArgumentOutOfRangeException("threshold");

        ArchiveX arLock = null;

        try
        {
            arLock = new ArchiveX();
            arLock.AddVersion((sbyte)40);
            arLock.AddInt32((int)ClusterMsg.UpdateProcThreshold);
            arLock.AddInt32(psid);
            arLock.AddInt32(threshold.ProcInstCountLimit);
            TimeSpan procInstCountDuration = threshold.ProcInstCountDuration;
            arLock.AddInt64(procInstCountDuration.Ticks);
            arLock.AddInt32(threshold.ActInstCountLimit);
            TimeSpan actInstCountDuration = threshold.ActInstCountDuration;
            arLock.AddInt64(actInstCountDuration.Ticks);
            arLock.Update();

            K2Cluster.BroadcastDBMessage(arLock);
        }
        finally
        {
            if (arLock != null)
            {
                arLock.Dispose();
            }
        }
    }

    /// <summary>
    /// Sets the server-wide default thresholds; only server admins may. The values are stored, then
    /// the in-memory defaults, then every cached process still on defaults, then the cluster.
    /// </summary>
    public static void SetServerThreshold(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        ProcSetThreshold kothreshold;
        string[] s;
        Exception e = null;

        ocon0 = (ClientConnection)ocon;

        try
        {
            ocon0.m_User.GetAllRights();

            RightsList lUser = null;

            lUser = ocon0.m_User.m_RightsList;

            // Only the server-admin check decides here; the rights loaded above do not take part.
            if ((VerifyAdminUser(ocon0.m_User) == false))
            {
                s = new string[2];
                s[0] = ocon0.m_User.FQN;
                s[1] = "SetServerThreshold";
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.SetServerThreshold", 28088, s);
            }

            int procInstCountLimit = ar.GetInt32();
            long procInstCountTicks = ar.GetInt64();
            int actInstCountLimit = ar.GetInt32();
            TimeSpan actInstCountDuration = TimeSpan.FromTicks(ar.GetInt64());
            TimeSpan procInstCountDuration =
                TimeSpan.FromTicks(procInstCountTicks);

            kothreshold =
                new ProcSetThreshold
                    (procInstCountLimit, procInstCountDuration, actInstCountLimit, actInstCountDuration, true);

            K2SQLNewInt.SetServerThreshold(kothreshold);

            // The static defaults are updated before the process cache, so processes loaded later
            // get the new values.
            UpdateServerThresholdCache(kothreshold);
            UpdateProcThresholdCache(0, kothreshold);

            if ((K2Cluster.m_Cluster == true))
            {
                BroadcastServerThresholdChange(kothreshold);
            }
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.SetServerThreshold", e);
        }
    }

    /// <summary>
    /// Copies the thresholds into the server's static defaults, which GetServerThreshold and
    /// processes without their own thresholds use. A null threshold throws.
    /// </summary>
    public static void UpdateServerThresholdCache(ProcSetThreshold threshold)
    {
        if (threshold == null)
            throw new ArgumentOutOfRangeException("threshold");

        K2Server.m_DefaultProcInstCount = threshold.ProcInstCountLimit;
        K2Server.m_DefaultProcInstTimespan = threshold.ProcInstCountDuration;
        K2Server.m_DefaultActInstCount = threshold.ActInstCountLimit;
        K2Server.m_DefaultActInstTimespan = threshold.ActInstCountDuration;
    }

    /// <summary>
    /// Sends new server thresholds to every node as UpdateServerThreshold, archive version 40, in
    /// the same field order as the process-set message but without an id.
    /// </summary>
    public static void BroadcastServerThresholdChange(ProcSetThreshold threshold)
    {
        if (threshold == null)
            throw new ArgumentOutOfRangeException("threshold");

        ArchiveX arLock = null;

        try
        {
            arLock = new ArchiveX();
            arLock.AddVersion((sbyte)40);
            arLock.AddInt32((int)ClusterMsg.UpdateServerThreshold);
            arLock.AddInt32(threshold.ProcInstCountLimit);
            TimeSpan procInstCountDuration = threshold.ProcInstCountDuration;
            arLock.AddInt64(procInstCountDuration.Ticks);
            arLock.AddInt32(threshold.ActInstCountLimit);
            TimeSpan actInstCountDuration = threshold.ActInstCountDuration;
            arLock.AddInt64(actInstCountDuration.Ticks);
            arLock.Update();

            K2Cluster.BroadcastDBMessage(arLock);
        }
        finally
        {
            if (arLock != null)
            {
                arLock.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns the server's current default thresholds, flagged as server default.
    /// </summary>
    public static void GetServerThreshold(object ocon, ArchiveX ar)
    {
        ArchiveX outCon;
        ClientConnection ocon0;
        ProcSetThreshold kothreshold;

        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        outCon = null;

        try
        {
            outCon = new ArchiveX();
            outCon.AddVersion(ocon0.m_Version);
            kothreshold = new ProcSetThreshold(K2Server.m_DefaultProcInstCount, K2Server.m_DefaultProcInstTimespan,
                                                K2Server.m_DefaultActInstCount, K2Server.m_DefaultActInstTimespan,
                                              true);

            kothreshold.Save(outCon);
            outCon.Update();

            ocon0.Send(outCon);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetServerThreshold", e);
        }
        finally
        {
            if (outCon != null)
            {
                outCon.Dispose();
            }
        }
    }

    /// <summary>
    /// Applies a batch of string table changes and refreshes each table touched. Each entry is an
    /// action byte and a table name followed by action-specific strings: 1 creates, 2 saves, 3
    /// removes. The refresh runs once per distinct upper-cased name after the whole batch.
    /// </summary>
    public static void SaveStringTable(object ocon, ArchiveX ar)
    {
        int intAction;
        string strComand, strDBServer, strStringTblName, strSQLCommand;

        Hashtable stList;

        IDictionaryEnumerator dictEnum;
        Exception e = null;
        string sKey;
        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            stList = new Hashtable();
            // Entries are read until the archive ends, so an empty batch refreshes nothing.
            while (ar.Position < ar.Size)
            {
                intAction = ar.GetByte();
                strComand = ar.GetString();
                // An action other than 1, 2 or 3 reads no extra fields and still marks its name
                // for refresh.
                switch (intAction)
                {
                    case 1:
                        {
                            strStringTblName = ar.GetString();
                            strDBServer = ar.GetString();
                            K2Sql.CreateStringTable(strComand, strStringTblName, strDBServer);
                            break;
                        }
                    case 2:
                        {
                            strSQLCommand = ar.GetString();
                            strDBServer = ar.GetString();
                            string sStringTable1 = ar.GetString();
                            K2Sql.SaveStringTable(strComand, strSQLCommand, strDBServer, sStringTable1);
                            break;
                        }
                    case 3:
                        {
                            string sStringTable = ar.GetString();
                            K2Sql.RemoveStringTable(strComand, sStringTable);
                            break;
                        }
                }
                // Names are collected upper-cased in a Hashtable, so "Table" and "TABLE" are
                // refreshed once.
                sKey = strComand.ToUpper();
                if ((!stList.Contains(sKey)))
                    stList.Add(sKey, null);
            }

            dictEnum = stList.GetEnumerator();
            while ((dictEnum.MoveNext()))
            {
                K2StringTable.RefreshStringTable((string)dictEnum.Key, true);
            }
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.SaveStringTable", e);
        }

    }
    /// <summary>
    /// Sets the default version of a process in the database and the local cache. On a cluster, the
    /// process name is broadcast as UpdateProcVersionDefault; this message has no version header.
    /// </summary>
    public static void SaveProcVerDefault(object ocon, ArchiveX ar)
    {
        ArchiveX arOut = null;
        string procMyName;
        int ver;
        ClientConnection ocon0;
        Exception e = null;

        ocon0 = (ClientConnection)ocon;

        try
        {
            procMyName = ar.GetString();
            ver = ar.GetInt32();
            K2Sql.SaveProcVerDefault(procMyName, ver, ocon0.m_User.FQN);
            // The local cache is updated right after the database.
            K2Sql.SaveProcVerDefaultCache(procMyName, ver);
            if ((K2Cluster.m_Cluster == true))
            {
                arOut = new ArchiveX();
                arOut.AddInt32((int)ClusterMsg.UpdateProcVersionDefault);
                arOut.AddString(procMyName);
                arOut.Update();

                K2Cluster.BroadcastDBMessage(arOut);
            }
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.SaveProcVerDefault", e);
        }
    }
    /// <summary>
    /// Replaces the list of server users and their admin, export and impersonate rights from an
    /// archive without a client connection. Users that are new or changed are saved, database users
    /// missing from the list are removed, the rights cache is refreshed and, on a cluster,
    /// UpdateServerRights is broadcast. Errors are logged and rethrown.
    /// </summary>
    public static void SaveServerUsers(ArchiveX ar)
    {
        ServerRights serverRights = null;
        ArchiveX arOut = null;
        IEnumerator eMy, ert;
        ServerRightsList svrList;
        ServerRights sRights = null;
        Exception e = null;

        try
        {
            ar.GetVersion();
            svrList = new ServerRightsList();
            while ((ar.Position < ar.Size))
            {
                // Each entry is an FQN and three flags from version 10; older entries have two
                // flags, and impersonate is false.
                if (ar.Version >= 10)
                {
                    svrList.AddServerRights(ar.GetString(), ar.GetBool(), ar.GetBool(), ar.GetBool());
                }
                else
                {
                    svrList.AddServerRights(ar.GetString(), ar.GetBool(), ar.GetBool(), false);
                }
            }

            ServerRightsList dbList = K2Sql.GetServerRightsList();
            eMy = svrList.GetEnumerator();

            while ((eMy.MoveNext()))
            {
                serverRights = (ServerRights)eMy.Current;
                // Only users whose flags differ from the database, or who are new, are written.
                if ((dbList.Compare(serverRights.m_User, serverRights.m_Admin, serverRights.m_Export, serverRights.m_Impersonate) == false))
                {
                    K2Sql.SaveServerUser(serverRights.m_User, serverRights.m_Admin, serverRights.m_Export, serverRights.m_Impersonate);
                }
            }

            ert = dbList.GetEnumerator();

            // Any database user missing from the incoming list loses server rights, so the list
            // must be complete.
            while ((ert.MoveNext()))
            {
                sRights = (ServerRights)ert.Current;
                if ((svrList.Contains(sRights.m_User) == false))
                {
                    K2Sql.RemoveServerUser(sRights.m_User);
                }
            }

            // Refresh reloads the cached rights list, which the Verify methods read.
            K2ServerRights.Refresh();

            if ((K2Cluster.m_Cluster == true))
            {
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)13);
                arOut.AddInt32((int)ClusterMsg.UpdateServerRights);
                arOut.Update();

                K2Cluster.BroadcastDBMessage(arOut);
            }
        }
        catch (Exception e1)
        {
            e = e1;
            K2Server.RaiseException("EvlaRix.SaveServerUsers", e);
            throw;
        }
    }

    /// <summary>
    /// Client version of SaveServerUsers, allowed only for server admins. It reads entries straight
    /// after the header and answers with success or the error text.
    /// </summary>
    public static void SaveServerUsers(object ocon, ArchiveX ar)
    {
        ServerRights serverRights = null;

        ArchiveX arOut = null;
        IEnumerator svrFunc;
        IEnumerator svrIDFunc;
        ServerRightsList svrList;
        Exception e = null;

        ServerRights userUmg = null;

        arOut = null;

        ClientConnection ocon0;
        ocon0 = (ClientConnection)ocon;

        try
        {
            if ((VerifyAdminUser(ocon0.m_User) == false))
            {
                string[] anAND = new string[2];
                anAND[0] = ocon0.m_User.FQN;
                anAND[1] = "SaveServerUsers";
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.SaveServerUsers", 28088, anAND);
            }

            svrList = new ServerRightsList();

            while ((ar.Position < ar.Size))
            {
                if (ar.Version >= 10)
                {
                    svrList.AddServerRights(ar.GetString(), ar.GetBool(), ar.GetBool(), ar.GetBool());
                }
                else
                {
                    svrList.AddServerRights(ar.GetString(), ar.GetBool(), ar.GetBool(), false);
                }
            }

            ServerRightsList dbList = K2Sql.GetServerRightsList();
            svrFunc = svrList.GetEnumerator();

            while ((svrFunc.MoveNext()))
            {
                serverRights = (ServerRights)svrFunc.Current;
                if ((dbList.Compare(serverRights.m_User, serverRights.m_Admin, serverRights.m_Export, serverRights.m_Impersonate) == false))
                {
                    K2Sql.SaveServerUser(serverRights.m_User, serverRights.m_Admin, serverRights.m_Export, serverRights.m_Impersonate);
                }
            }

            svrIDFunc = dbList.GetEnumerator();

            while ((svrIDFunc.MoveNext()))
            {
                userUmg = (ServerRights)svrIDFunc.Current;
                if ((svrList.Contains(userUmg.m_User) == false))
                {
                    K2Sql.RemoveServerUser(userUmg.m_User);
                }
            }

            K2ServerRights.Refresh();

            if ((K2Cluster.m_Cluster == true))
            {
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)13);
                arOut.AddInt32((int)ClusterMsg.UpdateServerRights);
                arOut.Update();

                K2Cluster.BroadcastDBMessage(arOut);
            }

            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.SaveServerUsers", e);
        }
    }
    /// <summary>
    /// Answers whether the given FQN is a server admin, as a single bool with no version header.
    /// </summary>
    public static void VerifyAdminUserByName(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        ArchiveX arOut;

        ocon0 = (ClientConnection)ocon;

        try
        {
            string UserFQN;

            ServerRightsList dbList = K2ServerRights.GetServerRightsList();
            UserFQN = ar.GetString();
            arOut = new ArchiveX();
            arOut.AddBool(VerifyAdminUser(UserFQN));
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.VerifyAdminUserEx", e);
        }
    }
    /// <summary>
    /// Answers whether the given FQN has export rights, as a single bool with no version header.
    /// </summary>
    public static void VerifyExportUserByName(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        ArchiveX arOut;

        ocon0 = (ClientConnection)ocon;

        try
        {
            string UserFQN;
            ServerRightsList dbList = K2ServerRights.GetServerRightsList();

            UserFQN = ar.GetString();
            arOut = new ArchiveX();
            arOut.AddBool(VerifyExportUser(UserFQN));
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.VerifyExportUserEx", e);
        }
    }
    /// <summary>
    /// Answers whether the given FQN may impersonate, as a single bool with no version header.
    /// </summary>
    public static void VerifyImpersonationUserByName(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        ArchiveX arOut;

        ocon0 = (ClientConnection)ocon;

        try
        {
            string UserFQN;
            ServerRightsList dbList = K2ServerRights.GetServerRightsList();
            UserFQN = ar.GetString();
            arOut = new ArchiveX();
            arOut.AddBool(VerifyImpersonationRights(UserFQN));
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.VerifyImpersonationUserEx", e);
        }
    }
    /// <summary>
    /// Reports the port, two empty strings, license data and the enabled processors. The license
    /// layout depends on the client version, and each enabled processor is sent as a 1-based byte
    /// taken from the processor bit mask.
    /// </summary>
    public static void GetServerInfo(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        ClientConnection ocon0;
        Exception e = null;

        ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            arOut.AddInt32(K2Server.m_Port);
            // The empty strings keep the field slots of the reply layout; clients from version 2
            // expect the second.
            arOut.AddString(string.Empty);

            if ((ocon0.m_Version >= 2))
            {
                arOut.AddString(string.Empty);
            }

            // From version 10: license type, product, user count, a zero byte and expiry date.
            if ((ocon0.m_Version >= 10))
            {
                arOut.AddByte((byte)K2Server.m_License.LicensedType);
                arOut.AddByte((byte)K2Server.m_License.LicensedProduct);
                arOut.AddInt32(K2Server.m_License.LicensedUsers);
                arOut.AddByte(0);
                DateTime dtExpiryDateLNSE = K2Server.m_License.ExpiryDate;
                arOut.AddDateTime(dtExpiryDateLNSE);
            }
            else
            {
                // Before version 10: license type and then either the user count, when above 0, or
                // the expiry date.
                arOut.AddByte((byte)K2Server.m_License.LicensedType);
                if ((K2Server.m_License.LicensedUsers > 0))
                {
                    arOut.AddInt32(K2Server.m_License.LicensedUsers);
                }
                else
                {
                    DateTime dtExpiryDate = K2Server.m_License.ExpiryDate;
                    arOut.AddDateTime(dtExpiryDate);
                }
            }

            int processors = 0;
            // Walks the bits of the processor mask. For example, mask 5 (binary 101) sends bytes 1
            // and 3: bit 0 is set, bit 1 is not, bit 2 is set, and the loop ends when pow reaches
            // 8.
            for (int pow = 1; (pow <= K2Server.m_ProcessorConfig); pow = (int)System.Math.Pow(2, processors))
            {
                if (((K2Server.m_ProcessorConfig & pow) != 0))
                {
                    arOut.AddByte((byte)(processors + 1));
                }

                processors++;
            }
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetServerInfo", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }
    /// <summary>
    /// Stores the port and processor mask; only server admins may. The connection string is passed
    /// to K2Sql with them. The rest of the archive is a list of 1-based processor numbers that are
    /// turned back into a bit mask.
    /// </summary>
    public static void SaveServerInfo(object ocon, ArchiveX ar)
    {
        int port, config;
        Exception e = null;

        ClientConnection ocon0 = (ClientConnection)ocon;

        try
        {
            if ((VerifyAdminUser(ocon0.m_User) == false))
            {
                string[] anAND = new string[2];
                anAND[0] = ocon0.m_User.FQN;
                anAND[1] = "SaveServerInfo";
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.SaveServerInfo", 28088, anAND);
            }

            port = ar.GetInt32();
            string connection = ar.GetString();
            config = 0;

            while ((ar.Position < ar.Size))
            {
                // Each processor number n sets bit n-1. For example, bytes 1 and 3 give 1 | 4 = 5,
                // the inverse of GetServerInfo.
                config = (config | (int)System.Math.Pow(2, (ar.GetByte() - 1)));
            }

            K2Sql.SaveServerInfo(port, connection, config);
            K2Server.m_Port = port;
            K2Server.m_ProcessorConfig = config;
            ocon0.Send();
        }
        catch (Exception e1)
        {
            e = e1;

            ocon0.SendError(Module1.GetErrorMessage(e));

            K2Server.RaiseException("EvlaRix.SaveServerInfo", e);
        }
    }
    /// <summary>
    /// Runs a destination-queue refresh for an instance from an async item. A missing instance
    /// removes the item. Another owner gets the whole item as an ExecuteAsync cluster message.
    /// Instances in a status accepted by the check below get a DestQueue state queued and are run;
    /// the others are just unlocked.
    /// </summary>
    public static void DestQueueProcInst(K2AsyncItem A_0)
    {
        ArchiveX arOut;
        ProcessInstance procInst;
        ProcInstLockSession serverLock;
        ProcInstStatus status;
        Exception e = null;

        e = null;
        serverLock = null;
        try
        {
            serverLock = K2Sql.LoadProcInst(A_0.m_ProcInstID);
            if (serverLock.ServerId < 0)
            {
                using (serverLock)
                {
                    serverLock = null;
                }

                K2Sql.RemoveAsyncItem(A_0.m_ID);
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.DestQueueProcInst", 28012);
            }
            else if (serverLock.ServerId > 0)
            {
                // The whole async item is saved into an ExecuteAsync message, archive version 19,
                // so the owner can run it without reloading it.
                arOut = new ArchiveX();
                arOut.AddVersion((sbyte)19);
                arOut.AddInt32((int)ClusterMsg.ExecuteAsync);
                A_0.Save(arOut);

                arOut.Update();
                K2Cluster.ForwardDBMessage(serverLock.ServerId, arOut);

                using (serverLock)
                {
                    serverLock = null;
                }

                return;
            }

            procInst = (ProcessInstance)serverLock.LockedItem;
            status = procInst.m_Status;

            // The status must be non-zero and either at most 2 or above 6. For example, status 1
            // or 7 runs, and 3 to 6 are skipped.
            if ((int)status != 0 && ((int)status <= 2 || (int)status > 6))
            {
                procInst.EnqueueState(new K2StateItem(SourceCode.KO.State.DestQueue, null, A_0.m_ItemID));
                procInst._RemoveAsyncItems.Add(A_0);
                procInst.SetStatus(ProcInstStatus.Running);
                procInst.Save();
                procInst.Run();

                if (serverLock != null && serverLock.IsLocked)
                {
                    serverLock.Unlock(false);
                    serverLock = null;
                }
            }
            else
            {
                // Skipped instances are unlocked with false and the item is left as it is.
                if (serverLock != null && serverLock.IsLocked)
                {
                    serverLock.Unlock(false);
                }

                serverLock = null;
            }
        }
        catch (Exception exception2)
        {
            e = exception2;

            if (serverLock != null && serverLock.IsLocked)
                serverLock.Unlock(true);

            K2Server.RaiseException("EvlaRix.DestQueueProcInst", e);
        }
    }
    /// <summary>
    /// Checks a user for export rights against the cached server rights list.
    /// </summary>
    public static bool VerifyExportUser(User user)
    {
        bool isValid;
        ServerRightsList dbList = K2ServerRights.GetServerRightsList();
        isValid = dbList.HasExportRights(user);
        return isValid;
    }
    /// <summary>
    /// String version: builds a temporary User for the FQN and disposes it after the check.
    /// </summary>
    public static bool VerifyExportUser(string userfqn)
    {
        bool isValid;
        User user = new User(userfqn);
        try
        {
            isValid = VerifyExportUser(user);
        }
        finally
        {
            ((IDisposable)user).Dispose();
        }
        return isValid;
    }
    /// <summary>
    /// Checks a user for server admin rights against the cached server rights list.
    /// </summary>
    public static bool VerifyAdminUser(User user)
    {
        bool isValid;
        ServerRightsList dbList = K2ServerRights.GetServerRightsList();
        isValid = dbList.HasAdminRights(user);
        return isValid;
    }
    /// <summary>
    /// String version: builds a temporary User for the FQN and disposes it after the check.
    /// </summary>
    public static bool VerifyAdminUser(string userfqn)
    {
        bool isValid;
        User user = new User(userfqn);
        try
        {
            isValid = VerifyAdminUser(user);
        }
        finally
        {
            ((IDisposable)user).Dispose();
        }
        return isValid;
    }
    /// <summary>
    /// Checks that a user is the one a worklist item is allocated to. Id 0 always passes, as does
    /// an item with no allocated user when no user is given; otherwise the two FQNs must match
    /// ignoring case.
    /// </summary>
    public static bool VerifyAllocatedUser(string userfqn, int wid)
    {
        byte isValid;
        if (wid == 0)
            return true;

        string usrAllocated = K2Sql.GetWorklistItemAllocatedUser(wid);

        if (string.IsNullOrEmpty(usrAllocated) && string.IsNullOrEmpty(userfqn))
            return true;

        // An allocated user compared with an empty FQN fails, as does an unallocated item compared
        // with a named user.
        isValid = (byte)((!string.IsNullOrEmpty(usrAllocated) && usrAllocated.Equals(userfqn, System.StringComparison.CurrentCultureIgnoreCase)) ? 1 : 0);
        return isValid != 0;
    }

    /// <summary>
    /// Checks a user for impersonate rights against the cached server rights list.
    /// </summary>
    public static bool VerifyImpersonationRights(User user)
    {
        bool isValid;
        ServerRightsList dbList = K2ServerRights.GetServerRightsList();
        isValid = dbList.HasImpersonateRights(user);
        return isValid;
    }

    /// <summary>
    /// String version: builds a temporary User for the FQN and disposes it after the check.
    /// </summary>
    public static bool VerifyImpersonationRights(string userfqn)
    {
        bool isValid;
        User user = new User(userfqn);
        try
        {
            isValid = VerifyImpersonationRights(user);
        }
        finally
        {
            ((IDisposable)user).Dispose();
        }
        return isValid;
    }

    /// <summary>
    /// Checks process admin rights for a worklist slot; a slot id of 0 or below, or an empty FQN,
    /// gives false without a query.
    /// </summary>
    public static bool VerifyProcAdminForSlot(int slotid, string userfqn)
    {
        byte isValid;
        if ((slotid > 0 && !(string.IsNullOrEmpty(userfqn))))
        {
            isValid = ((K2Sql.VerifyProcAdminForSlot(slotid, userfqn) == true) ? ((byte)1) : ((byte)0));
            return isValid != 0;
        }
        return false;
    }
    /// <summary>
    /// Decides whether a user may act for another. An empty name is refused and the user's own FQN,
    /// ignoring case, is always allowed. Another user needs managed-user mode to be on and
    /// IsManaging to return true.
    /// </summary>
    public static bool VerifyManagedUser(User manageruser, string manageduser)
    {
        if ((string.IsNullOrEmpty(manageduser)))
            return false;

        if ((manageruser.FQN.Equals(manageduser, System.StringComparison.CurrentCultureIgnoreCase)))
            return true;

        if ((K2Server.m_bManagedUserForWorklist == true) && (manageruser.IsManaging(manageduser)))
            return true;

        return false;
    }

    /// <summary>
    /// Maps a claims original issuer to a security label. When the server has an issuer map, the
    /// result is the mapped label or null if unmapped. Without a map, the server default label is
    /// returned. The reply carries the connection user before the label.
    /// </summary>
    public static void GetSecurityLabelFromOriginalIssuer(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        string originalIssuer;

        string secLabel;
        ClientConnection ocon0;
        Dictionary<string, string> originalIssuerSTSMap;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;

        try
        {
            originalIssuer = ar.GetString();
            secLabel = null;
            bool isUsingSTS = false;

            // A non-null map means claims go through a token service, so an unmapped issuer must
            // not fall back to the default label.
            originalIssuerSTSMap = K2Server.m_SecurityManager.OriginalIssuerToSecurityLabelMap();
            if (originalIssuerSTSMap != null)
            {
                // it means we are using STS for claims authentication
                // return either the mapped label or empty to indicate that
                isUsingSTS = true;
                if (originalIssuerSTSMap.ContainsKey(originalIssuer))
                {
                    secLabel = originalIssuerSTSMap[originalIssuer];
                }
            }

            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            ocon0.m_User.Save(arOut);

            //return security label if we are not using STS
            if (string.IsNullOrEmpty(secLabel) && !isUsingSTS)
            {
                secLabel = K2Server.m_SecurityManager.GetDefaultSecurityLabel();
            }

            arOut.AddString(secLabel);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception exception3)
        {
            e = exception3;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetSecurityLabelFromOriginalIssuer", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Finds the claim value mapped to a security label in the host server config file. The first
    /// LabelMapping element whose TranslatedValue matches, ignoring case, gives its ClaimValue. If
    /// none matches, null is sent. The reply carries the connection user before that value.
    /// </summary>
    public static void GetOriginalIssuerFromSecurityLabel(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        XmlReader rdr;
        FileStream fileStream;
        ClientConnection ocon0;
        Exception e = null;
        string mappedValue;
        string config_file = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;
        fileStream = null;
        rdr = null;

        try
        {
            string secLabel = ar.GetString();
            mappedValue = null;
            // The file is opened by name under the server folder on each request; there is no
            // cached copy.
            config_file = Path.Combine(K2Server.m_Folder, K2Server.m_configManager.HostServerConfigFileName);
            fileStream = new FileStream(config_file, FileMode.Open, FileAccess.Read);
            rdr = XmlReader.Create(fileStream);

            // Each LabelMapping checked must have a TranslatedValue attribute, since ToString on a
            // missing one throws and the client gets an error reply.
            while (rdr.ReadToFollowing("LabelMapping"))
            {
                if (rdr.NodeType == XmlNodeType.Element && string.Equals(rdr.Name, "LabelMapping", StringComparison.OrdinalIgnoreCase) && string.Equals(rdr["TranslatedValue"].ToString(), secLabel, StringComparison.OrdinalIgnoreCase))
                {
                    mappedValue = rdr["ClaimValue"];
                    break;
                }
            }

            if (fileStream != null)
            {
                fileStream.Close();
            }

            if (rdr != null)
            {
                rdr.Close();
            }

            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            ocon0.m_User.Save(arOut);
            arOut.AddString(mappedValue);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception exception5)
        {
            e = exception5;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.GetSecurityLabelFromOriginalIssuer", e);
        }
        finally
        {
            if (fileStream != null)
            {
                fileStream.Dispose();
            }

            if (rdr != null)
            {
                rdr.Dispose();
            }

            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Switches the connection to act as another user. From archive version 20 a type and an
    /// allow-proxy flag follow the user name. Type 2 is handled by the server delegation context.
    /// Any other type needs impersonate rights and keeps the real user for RevertUser. The reply
    /// carries the resulting user and true.
    /// </summary>
    public static void ImpersonateUser(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0;
        ArchiveX arOut;
        string[] s;
        string proxyUser;
        string[] s1 = null;
        s = null;
        string[] s0;
        int intTest;
        Exception e = null;
        string[] s2 = null;
        bool allowProxy;
        bool delegated;
        ImpersonationType proxyType;
        ServerRightsList list;
        LoggerException exception = null;
        list = null;
        s0 = null;
        e = null;
        ocon0 = (ClientConnection)ocon;
        arOut = null;

        try
        {
            proxyUser = ar.GetString();
            proxyType = (ImpersonationType)1;
            allowProxy = false;
            delegated = false;

            // Older archives default to type 1 and allowProxy false, which leads to the
            // impersonate-rights path.
            if (ar.Version >= 20)
            {
                proxyType = (ImpersonationType)(ushort)ar.GetInt16();
                allowProxy = ar.GetBool();

                // if the proxy type is delegation, go down this new code path.  this use is different from the old behaviour.
                if (proxyType == (ImpersonationType)2)
                {
                    try
                    {
                        // The delegation context is read as a number: 1 rejects with message 3014,
                        // 2 switches the user after logging 3010, and 3 switches only when the
                        // client allowed proxying, else rejects with 3012. Any other value leaves
                        // the user unchanged.
                        intTest = (ushort)K2Server.m_DelegationContext;
                        switch (intTest)
                        {
                            case 1:
                                s0 = new string[1];
                                s0[0] = K2Server.m_DelegationContext.ToString();
                                K2Server.GetLogger().ThrowLogMessage("EvlaRix.ImpersonateUser", 3014, s0);
                                break;
                            // Delegation replaces m_User without keeping a real user or setting
                            // m_Impersonating, so RevertUser cannot undo it.
                            case 2:
                                s1 = new string[3];
                                s1[0] = ocon0.m_User.FQN;
                                s1[1] = proxyUser;
                                s1[2] = "K2WorkflowServer";
                                K2Server.GetLogger().LogMessage("EvlaRix.ImpersonateUser", 3010, s1);
                                ocon0.m_User = CreateUser(proxyUser);
                                break;
                            case 3:
                                if (allowProxy)
                                {
                                    s = new string[3];
                                    s[0] = ocon0.m_User.FQN;
                                    s[1] = proxyUser;
                                    s[2] = "K2WorkflowServer";
                                    K2Server.GetLogger().LogMessage("EvlaRix.ImpersonateUser", 3010, s);
                                    ocon0.m_User = CreateUser(proxyUser);
                                }
                                else
                                {
                                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.ImpersonateUser", 3012);
                                }
                                break;
                        }
                    }
                    catch (LoggerException exception1)
                    {
                        exception = exception1;
                        K2Server.GetLogger().LogExceptionMsg(exception);
                        throw;
                    }

                    // Set after the switch for every delegation value, so the impersonate-rights
                    // path below is skipped even when nothing was switched.
                    delegated = true;
                }
            }

            // should only reach this point if we are not using any kind of delegation
            if (delegated == false)
            {
                // only administrative users can do this.
                list = K2ServerRights.GetServerRightsList();

                // Impersonation requires impersonate rights in the server rights list, else
                // message 28026 is raised with both FQNs.
                if ((list.HasImpersonateRights(ocon0.m_User) == false))
                {
                    s2 = new string[2];
                    s2[0] = ocon0.m_User.FQN;
                    s2[1] = proxyUser;
                    K2Server.GetLogger().ThrowLogMessage("EvlaRix.ImpersonateUser", 28026, s2);
                }

                // Save original user, then create impersonated user
                ocon0.m_RealUser = ocon0.m_User;
                ocon0.m_User = CreateUser(proxyUser);
                // This flag is what StartProcessInstance and RevertUser look at to find the real
                // user.
                ocon0.m_Impersonating = true;
            }

            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            ocon0.m_User.Save(arOut);
            arOut.AddBool(true);
            arOut.Update();

            ocon0.Send(arOut);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));

            K2Server.RaiseException("EvlaRix.ImpersonateUser", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Fills in a user from the identity service. The client sends a user and gets it back with id,
    /// label, FQN, name, description, email and manager filled in when the identity is found, or
    /// unchanged when it is not.
    /// </summary>
    public static void LoadUser(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        SourceCode.Workflow.Client.User user;
        ClientConnection ocon0;
        ICachedIdentity identity = null;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;

        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            user = new SourceCode.Workflow.Client.User();
            user.Load(ar);
            // The lookup uses identity type 1 and no extra filter; a null result leaves the user
            // as the client sent it.
            identity = K2Server.m_IdentityService.GetIdentityFromName(new FQName(user.FQN), (IdentityType)1, null);

            if (identity != null)
            {
                user.m_IdentityId = identity.ID;
                user.m_Label = identity.FullyQualifiedName.Label;
                user.m_FQN = identity.FullyQualifiedName.FQN;
                user.m_Name = identity.FullyQualifiedName.FullName;

                string manager;
                // Description and Email must be present, since ToString on a missing property
                // throws, while Manager falls back to an empty string.
                user.m_Descr = identity.Properties["Description"].ToString();
                user.m_Email = identity.Properties["Email"].ToString();
                if (identity.Properties["Manager"] != null)
                {
                    manager = identity.Properties["Manager"].ToString();
                }
                else
                {
                    manager = string.Empty;
                }

                user.m_Manager = manager;
            }
            user.Save(arOut);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));

            K2Server.RaiseException("EvlaRix.LoadUser", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns the managed groups of a user: from archive version 21 the FQN comes from the
    /// archive, before that it is the connection user.
    /// </summary>
    public static void LoadManagedGroups(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        ClientConnection ocon0;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);

            string fqn = null;

            // if a user parameter was set, use that, else use the logged in users fqn
            if (ar.Version >= 21)
            {
                fqn = ar.GetString();
            }
            else
            {
                fqn = ocon0.m_User.FQN;
            }

            User user = new User(fqn);

            // get the managed groups
            user.ManagedGroups.Save(arOut);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.LoadManagedGroups", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns the users managed by a user, picking the FQN the same way as LoadManagedGroups.
    /// </summary>
    public static void LoadManagedUsers(object ocon, ArchiveX ar)
    {
        ArchiveX arOut;
        ClientConnection ocon0;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        arOut = null;
        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);

            string fqn = null;

            // if a user parameter was set, use that, else use the logged in users fqn
            if (ar.Version >= 21)
            {
                fqn = ar.GetString();
            }
            else
            {
                fqn = ocon0.m_User.FQN;
            }

            User user = new User(fqn);

            user.ManagedUsers.Save(arOut);
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.LoadManagedUsers", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Ends impersonation and answers with the current user and a bool that says whether a revert
    /// happened.
    /// </summary>
    public static void RevertUser(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0 = (ClientConnection)ocon;

        ArchiveX arOut = null;

        try
        {
            arOut = new ArchiveX();
            arOut.AddVersion(ocon0.m_Version);
            // Only impersonation from ImpersonateUser's rights path sets the flag; otherwise the
            // flags are cleared and false is sent.
            if ((ocon0.m_Impersonating))
            {
                ocon0.m_User = ocon0.m_RealUser;
                ocon0.m_RealUser = null;
                ocon0.m_Impersonating = false;
                ocon0.m_User.Save(arOut);
                arOut.AddBool(true);
            }
            else
            {
                ocon0.m_RealUser = null;
                ocon0.m_Impersonating = false;
                ocon0.m_User.Save(arOut);
                arOut.AddBool(false);
            }
            arOut.Update();
            ocon0.Send(arOut);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.RevertUser", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }
    /// <summary>
    /// Returns the ViewFlow URL format from environment settings. It needs archive version 23 or
    /// later; older archives get an error with an empty message.
    /// </summary>
    public static void LoadViewFlow(object ocon, ArchiveX ar)
    {
        string sourceCodeEnvironmentSettingsHostableServer;
        ArchiveX arOut = null;
        string strVFURLFormat = null;
        ClientConnection ocon0;
        Exception e = null;
        ocon0 = (ClientConnection)ocon;

        try
        {
            if (ar.Version >= 23)
            {
                sourceCodeEnvironmentSettingsHostableServer = "SourceCode.EnvironmentSettings.Runtime.EnvironmentSettingsHostableServer";
                string methName = "GetDefaultEnvironmentFieldData";
                object[] stackedArgs = new object[1];
                // The fixed identifier selects the environment field to read; the call returns its
                // default value as a string.
                stackedArgs[0] = "4CF1378B-533D-488F-B9F2-D72EA578EEA9";
                strVFURLFormat = string.Empty;
                strVFURLFormat =
                    (string)
                        K2Server.MarshalHostServerSession(sourceCodeEnvironmentSettingsHostableServer, methName, stackedArgs, K2Server.m_SecurityManager.GetDefaultServerSession());
                if (string.IsNullOrEmpty(strVFURLFormat))
                {
                    throw new Exception(Global.m_RM.GetString("ViewFlowURLNotFound"));
                }

                // A trailing slash is trimmed before the page path is added, so a base with or
                // without it gives the same URL; {0} is left for the client to fill with a process
                // id.
                if (strVFURLFormat.EndsWith("/"))
                {
                    strVFURLFormat = strVFURLFormat.Remove(strVFURLFormat.Length - 1);
                }

                strVFURLFormat = strVFURLFormat + "/ViewFlow/ViewFlow.aspx?ProcessID={0}";

                arOut = new ArchiveX();
                arOut.AddVersion(ocon0.m_Version);
                arOut.AddString(strVFURLFormat);
                arOut.Update();
                ocon0.Send(arOut);
            }
            else
            {
                throw new Exception("");
            }
        }
        catch (Exception e1)
        {
            e = e1;
            ocon0.SendError(Module1.GetErrorMessage(e));

            K2Server.RaiseException("EvlaRix.LoadViewFlow", e);
        }
        finally
        {
            if (arOut != null)
            {
                arOut.Dispose();
            }
        }
    }

    /// <summary>
    /// Out-of-office calls are passed to OutOfOfficeWorker, each building a worker over the
    /// connection and archive and calling one method.
    /// </summary>
    public static void GetUserStatus(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon,ar);
        kow.GetActionerStatus();
    }

    /// <summary>
    /// Sets the actioner's out-of-office status through a new OutOfOfficeWorker.
    /// </summary>
    public static void SetUserStatus(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.SetActionerStatus();
    }

    /// <summary>
    /// Shares the worklist through a new OutOfOfficeWorker.
    /// </summary>
    public static void ShareWorkList(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.ShareWorkList();
    }

    /// <summary>
    /// Lists work types through a new OutOfOfficeWorker.
    /// </summary>
    public static void GetWorkTypes(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.GetWorkTypes();
    }

    /// <summary>
    /// Updates a work type through a new OutOfOfficeWorker.
    /// </summary>
    public static void UpdateWorkType(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.UpdateWorkType();
    }

    /// <summary>
    /// Deletes a work type through a new OutOfOfficeWorker.
    /// </summary>
    public static void DeleteWorkType(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.DeleteWorkType();
    }

    /// <summary>
    /// Returns the actioner's share settings through a new OutOfOfficeWorker.
    /// </summary>
    public static void GetCurrentSharingSettings(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.GetActionerShareSettings();
    }

    /// <summary>
    /// Removes sharing through a new OutOfOfficeWorker.
    /// </summary>
    public static void UnShare(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.UnShare();
    }

    /// <summary>
    /// Deletes the actioner's share settings through a new OutOfOfficeWorker.
    /// </summary>
    public static void DeleteShareSettings(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.DeleteActionerShareSettings();
    }

    /// <summary>
    /// Deletes a work-type share destination through a new OutOfOfficeWorker.
    /// </summary>
    public static void DeleteWorkTypeDestination(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.DeleteWorkTypeShare();
    }

    /// <summary>
    /// Deletes a work-type exception share through a new OutOfOfficeWorker.
    /// </summary>
    public static void DeleteExceptionDestination(object ocon, ArchiveX ar)
    {
        OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar);
        kow.DeleteWorkTypeExceptionShare();
    }

    /// <summary>
    /// Unlike the other out-of-office wrappers, this one disposes its worker after the call.
    /// </summary>
    public static void CheckAsync(object ocon, ArchiveX ar)
    {
        using (OutOfOfficeWorker kow = new OutOfOfficeWorker(ocon, ar))
        {
            kow.CheckAsync();
        }
    }

    /// <summary>
    /// Returns one server setting by name as a typed object.
    /// </summary>
    public static void ServerSettingGet(object ocon, ArchiveX ar)
    {
        ArchiveX outCon = null;
        ClientConnection ocon0 = (ClientConnection)ocon;

        outCon = null;

        try
        {
            outCon = new ArchiveX();
            outCon.AddVersion(ocon0.m_Version);
            // AddObject writes the value with its type, so the client gets whatever type K2Sql
            // stored.
            outCon.AddObject(K2Sql.ServerSettingGet(ar.GetString()));
            outCon.Update();
            ocon0.Send(outCon);
        }
        catch (Exception e)
        {
            ocon0.SendError(Module1.GetErrorMessage(e));
            K2Server.RaiseException("EvlaRix.ManagedUsersEnableForWorklist", e);
        }
        finally
        {
            if (outCon != null)
            {
                outCon.Dispose();
            }
        }
    }

    /// <summary>
    /// Guards handlers that need the database. When the shared online flag is false, message 24108
    /// is raised; callers run it before their try blocks.
    /// </summary>
    public static void DoChecks()
    {
        if (K2SqlShared.m_Online == false)
        {
            K2Server.GetLogger().ThrowLogMessage("EvlaRix.DoChecks", 24108);
        }
    }
}
