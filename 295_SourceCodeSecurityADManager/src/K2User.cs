/*
 * Abstract IK2User base: every member is abstract, so subclasses supply description, email,
 * manager, managed users and name.
 */
using System.Collections;
using System.ComponentModel;
using SourceCode.K2UMI;

namespace SourceCode.Security.ADManager
{
  internal abstract class K2User : IK2User
  {
    public abstract string Description { get; set; }

    public abstract string Email { get; set; }

    public abstract ArrayList ManagedUsers { get; }

    public abstract string Manager { get; set; }

    public abstract string Name { get; set; }
  }
}
