using SourceCode.Install.Logging;

namespace SourceCode.Install.Package.Targets
{
   /// <summary>
   /// TargetList provides a custom list type that maintains a lookup of targets
   /// by id to provide quick access to a target by id.
   /// </summary>
   public class TargetList : System.Collections.Generic.List<Target>
   {
      private readonly System.Collections.Generic.Dictionary<string, Target> _targetLookup = new System.Collections.Generic.Dictionary<string, Target>();

      /// <summary>
      /// Initializes a new instance of the <see cref="TargetList"/> class.
      /// </summary>
      public TargetList()
      {
      }

      /// <summary>
      /// Adds the specified target to the list.
      /// </summary>
      /// <param name="target">The target.</param>
      /// <returns>Target.</returns>
      public new Target Add(Target target)
      {
         // The lookup and the base list are kept in step only through this method. Calls to the
         // base List members such as Insert, Remove or AddRange, or to this class through a List
         // reference, bypass the lookup.
         if (!this._targetLookup.ContainsKey(target.ID))
         {
            base.Add(target);
            this._targetLookup.Add(target.ID, target);
            return target;
         }
         else
         {
            Log.Write(string.Format("Target {0} already on component's target list, skipping.", target.ID));
            // A duplicate ID returns null instead of throwing, so callers must check the result
            // before using it.
            return null;
         }
      }

      /// <summary>
      /// Gets the target with the specified id.
      /// </summary>
      /// <param name="targetId">The target id.</param>
      /// <returns>Target.</returns>
      public Target this[string targetId]
      {
         get 
         {
            if (_targetLookup.ContainsKey(targetId))
            {
               return _targetLookup[targetId];
            }
            else
            {
               // Missing IDs throw IndexOutOfRangeException, not KeyNotFoundException. Call
               // HasTarget first to avoid the exception.
               throw new System.IndexOutOfRangeException(string.Format("Could not find target: {0}", targetId));
            }
         }
      }

      /// <summary>
      /// Determines whether the collection contains a target.
      /// </summary>
      /// <param name="id">The target id.</param>
      /// <returns><c>true</c> if the specified id has a target; otherwise, <c>false</c>.</returns>
      public bool HasTarget(string id)
      {
         return this._targetLookup.ContainsKey(id);
      }
   }
}
