/// <summary>
/// Empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour to a
/// GameObject.
/// </summary>
public class AIMatchBridgeBinding : UnityEngine.MonoBehaviour
{
}
