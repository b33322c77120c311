using UnityEngine;

namespace Network.MatchEvents
{
	/// <summary>
	/// Данные о присоединении игрока
	/// </summary>
	[System.Serializable]
	public class PlayerJoinedData
	{
		/// <summary>
		/// Field names use snake_case to match the server's JSON keys for Newtonsoft.
		/// </summary>
		public string user_id;
		public string username;
		/// <summary>
		/// Vector2 is read by Newtonsoft from its x and y fields.
		/// </summary>
		public Vector2 position;
		/// <summary>
		/// Only carried in the data; no processor shown reads it.
		/// </summary>
		public long timestamp;
	}
	
	/// <summary>
	/// Данные об отключении игрока
	/// </summary>
	[System.Serializable]
	public class PlayerLeftData
	{
		public string user_id;
		public long timestamp;
	}
	
	/// <summary>
	/// Данные о атаке игрока
	/// </summary>
	[System.Serializable]
	public class PlayerAttackedData
	{
		public string user_id;
		public Vector2 target_position;
		public int weapon_type;
		public float damage;
		public long timestamp;
	}
	
	/// <summary>
	/// Данные о смерти игрока
	/// </summary>
	[System.Serializable]
	public class PlayerDiedData
	{
		public string user_id;
		public string killer_id;
		public long timestamp;
	}
	
	/// <summary>
	/// Данные о начале матча
	/// </summary>
	[System.Serializable]
	public class MatchStartedData
	{
		public string match_id;
		public long timestamp;
	}
	
	/// <summary>
	/// Данные об окончании матча
	/// </summary>
	[System.Serializable]
	public class MatchEndedData
	{
		public string match_id;
		public string winner_id;
		public long timestamp;
	}
}
