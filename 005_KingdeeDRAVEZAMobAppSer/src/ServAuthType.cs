namespace Kingdee.DRAVEZA.MobAppSer
{
	internal enum ServAuthType
	{
		eOverTime = 4,
		eExperience = 3,
		eTrial = 2,
		eGenuine = 1,
		/// <summary>
		/// ePirate is zero, so an unset value falls back to it.
		/// </summary>
		ePirate = 0,
		eWhb = 5,
		eWhbOverTime = 6
	}
}
