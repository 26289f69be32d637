namespace RalreLin.Addin.Behaviours
{
	/// <summary>
	/// Order in which behaviours are executed
	/// </summary>
	internal enum Priority
	{
		Highest = 0,
		High = 1,
		Normal = 2,
		Low = 3,
		Lowest = 4,
	}
}
