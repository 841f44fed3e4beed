namespace SourceCode.SmartObjects.Services.AD
{
    /// <summary>
    /// The object types K2UserManager2.GetOUMembers lists: 0 the users, 1 the groups of an OU.
    /// </summary>
    enum K2Object_Types
    {
        Users = 0,
        Groups = 1
    }
}
