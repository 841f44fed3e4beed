namespace SourceCode.ComponentModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Aggregates the list of all MemberItemBase objects in the model.
    /// </summary>
	public class MemberItemVisitor : VisitorBase
	{
		/// <summary>
		/// Keyed by "Name|Namespace", so two members may share a name as long as their namespaces
		/// differ.
		/// </summary>
		Dictionary< string, MemberItemBase > _memberList;

		/// <summary>
		/// Initializes a new instance of <see cref="MemberItemVisitor"/>.
		/// </summary>
		public MemberItemVisitor()
		{
            _memberList = new Dictionary< string, MemberItemBase >();
		}

		/// <summary>
		/// Gets the list of members.
		/// </summary>
        public Dictionary< string, MemberItemBase > MembersList
		{
			get { return _memberList; }
		}

		/// <summary>
		/// Reserved.
		/// </summary>
		/// <param name="modelItem">Model item.</param>
		protected override void OnVisit(INamedItem modelItem)
		{
			if(modelItem is MemberItemBase)
			{
				var member = (MemberItemBase)modelItem;
                // For example, a member "Total" in namespace "Sales" gets the key "Total|Sales".
                string key = string.Format("{0}|{1}", member.Name, member.Namespace);
                if (_memberList.ContainsKey(key))
                {
                    // A second member with the same key stops the whole visit; the message names
                    // the nearest member ancestor, or the direct parent when there is none.
                    throw new ModelException( ((IReferableItem<ModelReference>)member.Model).GetReference(), string.Format( Resources.ErrorDuplicatedMemberFound,
                        member.ItemType.ToString(), key, member.GetParentOfType< MemberItemBase >() == null ? member.ParentItem.Name : member.GetParentOfType< MemberItemBase >().Name ));
                }
                
                _memberList.Add(key, member);
			}

			// The base call comes after registration, so nested members are visited after their
			// parent has been added.
			base.OnVisit(modelItem);
		}

		/// <summary>
		/// Begin visit.
		/// </summary>
		/// <param name="root">Root.</param>
		public override void Begin(INamedItem root)
		{
			// Clearing first lets one visitor instance be reused on another root without keeping
			// stale members.
			_memberList.Clear();
			base.Begin(root);
		}
	}
}
