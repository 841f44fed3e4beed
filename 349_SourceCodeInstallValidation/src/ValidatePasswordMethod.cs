namespace SourceCode.Install.Validation
{
    /// <summary>
    /// Checks a user's password (UserAccounts.IsValidPassword by default).
    /// </summary>
    public delegate bool ValidatePasswordMethod(string userName, string password);
}
