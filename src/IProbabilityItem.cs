/// <summary>
/// Implementing types expose a read-only float named Probability.
/// </summary>
public interface IProbabilityItem
{
    float Probability { get; }
}
