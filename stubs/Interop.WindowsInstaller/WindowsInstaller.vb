' Stand-in for the Windows Installer COM interop types: the members the installer libraries call.
Imports System.Collections
Imports System.Runtime.InteropServices

Namespace WindowsInstaller

    ''' <summary>
    ''' Only the absent state is declared here, unlike Windows Installer, which also defines
    ''' advertised, local, source and unknown states, so other returned states have no named member.
    ''' </summary>
    Public Enum MsiInstallState
        msiInstallStateAbsent = 2
    End Enum

    ''' <summary>
    ''' Only read-only mode is declared here, unlike Windows Installer, which also defines transact,
    ''' direct and create modes.
    ''' </summary>
    Public Enum MsiOpenDatabaseMode
        msiOpenDatabaseModeReadOnly = 0
    End Enum

    <ComImport, Guid("E6B60C8C-8619-4D67-8D6E-35D2087BBDC1"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface StringList
        Inherits IEnumerable
        Default ReadOnly Property Item(Index As Integer) As String
        ReadOnly Property Count As Integer
    End Interface

    <ComImport, Guid("024412A5-DBAE-440F-83E7-7EB9FD7DA970"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Record
        Property StringData(Field As Integer) As String
        ReadOnly Property FieldCount As Integer
    End Interface

    <ComImport, Guid("8A240B37-2319-4C5A-8D1A-C357FA320F47"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface View
        Sub Execute(Optional Params As Record = Nothing)
        Function Fetch() As Record
    End Interface

    <ComImport, Guid("CD33102A-B86B-4BE2-974B-55393FD9A995"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Database
        Function OpenView(Sql As String) As View
    End Interface

    <ComImport, Guid("04F2E9BC-88CB-41AD-9ED1-B87B706FBBCF"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Installer
        ReadOnly Property Version As String
        ReadOnly Property Products As StringList
        ReadOnly Property Components As StringList
        ReadOnly Property ProductInfo(Product As String, Attribute As String) As String
        ReadOnly Property Features(Product As String) As StringList
        ReadOnly Property FeatureState(Product As String, Feature As String) As MsiInstallState
        ReadOnly Property Patches(Product As String) As StringList
        ReadOnly Property ComponentPath(Product As String, Component As String) As String
        Function CreateRecord(Count As Integer) As Record
        Function OpenDatabase(DatabasePath As String, OpenMode As Object) As Database
        Function ExtractPatchXMLData(PatchPath As String) As String
    End Interface

End Namespace
