/*
 * Process lock session whose UnloadItem returns the result of Unload on the locked Process.
 */
namespace SourceCode.Threading
{
  using SourceCode.KO;

  internal class ProcessLockSession : LockSession<int, Process>
  {
    public ProcessLockSession(LockItem<int, Process> lockItem)
      : base(lockItem)
    { }

    internal bool UnloadItem()
    {
      return base.Item.Unload();
    }
  }
}
