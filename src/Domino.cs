/// <summary>
/// Some common convenience methods and constants for domino gaming.
/// </summary>
public class Domino
{
	/// <summary>
	/// The number of bones in a standard set of dominoes.
	/// </summary>
	public const int NumberBonesInSet = 28;
	
	/// <summary>
	/// The maximum number of pips on a given domino.
	/// </summary>
	public const int MaxNumberPips = 6;
	
	/// <summary>
	/// The max number of dominoes in a foreground player's hand.
	/// </summary>
	public const int HandSize= 7;
	
	/// <summary>
	/// The number of dominoes left in the boneyard once both hands are dealt.
	/// </summary>
	public const int BoneyardSize = NumberBonesInSet - 2 * HandSize;
}
