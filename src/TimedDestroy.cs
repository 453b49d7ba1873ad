/// <summary>
/// A pooled effect that callers time out with Destroy(seconds).
/// </summary>
public class TimedDestroy : PooledObject
{
}
