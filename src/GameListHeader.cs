/*
 * Section header holding the title label that table controllers set.
 */
using UnityEngine;

public class GameListHeader : BehaviourBase
{
	public Label titleLabel;
}
