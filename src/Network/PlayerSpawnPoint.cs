using UnityEngine;

namespace Network
{
	/// <summary>
	/// Точка спавна для мультиплеерного матча
	/// Прикрепляется к GameObject на игровой карте в позициях спавна игроков
	/// </summary>
	public class PlayerSpawnPoint : MonoBehaviour
	{
		[Header("Настройки спавна")]
		[SerializeField] private bool isActive = true;
		[SerializeField] private int spawnPointId;
		/// <summary>
		/// Radius in world units for GetRandomSpawnPosition; 0 always gives the exact point.
		/// </summary>
		[SerializeField] private float spawnRadius = 1f;
		/// <summary>
		/// Serialized so a point can be marked occupied in the editor; Reserve and Release change
		/// it at runtime.
		/// </summary>
		[SerializeField] private bool isReserved;
		
		[Header("Визуализация")]
		[SerializeField] private bool showGizmos = true;
		[SerializeField] private Color gizmoColor = Color.green;
		
		/// <summary>
		/// Активна ли точка спавна
		/// </summary>
		public bool IsActive => isActive;
		
		/// <summary>
		/// ID точки спавна
		/// </summary>
		public int SpawnPointId => spawnPointId;
		
		/// <summary>
		/// Зарезервирована ли точка (уже занята игроком)
		/// </summary>
		public bool IsReserved => isReserved;
		
		/// <summary>
		/// Позиция точки спавна
		/// </summary>
		public Vector2 Position => transform.position;
		
		/// <summary>
		/// Радиус спавна
		/// </summary>
		public float SpawnRadius => spawnRadius;
		
		/// <summary>
		/// Зарезервировать точку (удалить из пула доступных)
		/// </summary>
		public void Reserve()
		{
			this.isReserved = true;
			Debug.Log($"[PlayerSpawnPoint] Точка спавна {spawnPointId} зарезервирована");
		}
		
		/// <summary>
		/// Освободить точку (вернуть в пул доступных)
		/// </summary>
		public void Release()
		{
			this.isReserved = false;
			Debug.Log($"[PlayerSpawnPoint] Точка спавна {spawnPointId} освобождена");
		}
		
		/// <summary>
		/// Получить случайную позицию в радиусе спавна
		/// </summary>
		public Vector2 GetRandomSpawnPosition()
		{
			// insideUnitCircle is uniform over the unit disc; with radius 2 and position (3,1)
			// results lie within 2 units of (3,1).
			Vector2 randomOffset = Random.insideUnitCircle * spawnRadius;
			return Position + randomOffset;
		}
		
		/// <summary>
		/// Проверить, доступна ли точка для спавна
		/// </summary>
		public bool IsAvailable()
		{
			// Both flags must allow it; an inactive point stays unavailable even when released.
			return isActive && !isReserved;
		}
		
		/// <summary>
		/// Отрисовка gizmos в редакторе
		/// </summary>
		private void OnDrawGizmos()
		{
			if (!showGizmos) return;
			
			// Рисуем точку спавна
			Gizmos.color = isReserved ? Color.red : gizmoColor;
			Gizmos.DrawWireSphere(Position, spawnRadius);
			
			// Рисуем крест в центре
			Gizmos.color = Color.white;
			// Each arm of the cross is 1 unit long regardless of spawnRadius.
			Gizmos.DrawLine(Position + Vector2.left * 0.5f, Position + Vector2.right * 0.5f);
			Gizmos.DrawLine(Position + Vector2.up * 0.5f, Position + Vector2.down * 0.5f);
		}
		
		/// <summary>
		/// Отрисовка gizmos при выборе объекта
		/// </summary>
		private void OnDrawGizmosSelected()
		{
			if (!showGizmos) return;
			
			Gizmos.color = Color.yellow;
			// Drawn 20% wider than the radius so it stays visible outside the normal gizmo circle.
			Gizmos.DrawWireSphere(Position, spawnRadius * 1.2f);
		}
	}
}
