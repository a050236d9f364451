/*
 * Holds references to the player, opponent and versus labels.
 */
using UnityEngine;

public class Countdown : BehaviourBase
{
    public DoubleLabel playerNameDoubleLabel;
    public DoubleLabel opponentNameDoubleLabel;
    public DoubleLabel vsDoubleLabel;

    public void Awake()
    {
    }
}
