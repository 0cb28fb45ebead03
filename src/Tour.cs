/// <summary>
/// A tour's races, in the order they are raced.
/// </summary>
public class Tour
{
	private readonly string[] m_raceNames;

	public Tour(params string[] _raceNames)
	{
		m_raceNames = _raceNames;
	}

	public string DisplayRaceName(int _race)
	{
		return m_raceNames[_race];
	}
}
