namespace SourceCode.SmartObjects.Services.FeatureSettings
{
    /// <summary>
    /// Tells whether the user of the current session is an administrator.
    /// </summary>
    interface IAuthManager
    {
        bool IsCurrentUserAdmin();

        void ThrowIfNotAdmin();
    }
}
