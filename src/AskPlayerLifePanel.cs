using UnityEngine;

/// <summary>
/// Panel that BuyLivesPanel's ask-friends button shows. The game has no request for asking
/// in-game friends for a life (only the Facebook request and sending lives), so the panel is only
/// shown and closed; what it displays comes from the scene.
/// </summary>
public class AskPlayerLifePanel : MonoBehaviour
{
}
