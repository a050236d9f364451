/*
 * Small skinned cell whose SetFields subclasses override to show a user.
 */
using System;
using UnityEngine;

public class UserTableCell : SmallSkinnedTableCell {
    public virtual void SetFields(User user, Action action) { }
}
