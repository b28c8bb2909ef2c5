/// <summary>
/// IStatsWorker that keeps nothing: Init, both SetStat overloads and ClearStats are empty, and both
/// GetStat overloads return zero.
/// </summary>
public class VoidStatsWorker : IStatsWorker
{
    public void Init()
    {

    }

    public void SetStat(string key, int value)
    {

    }

    public void SetStat(string key, float value)
    {

    }

    public void GetStat(string key, out int value)
    {
        value = 0;
    }

    public void GetStat(string key, out float value)
    {
        value = 0;
    }

    public void ClearStats()
    {

    }

}
