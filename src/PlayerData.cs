/*
 * Declares PlayerData, a plain non-MonoBehaviour class that holds no fields, properties or
 * methods.
 */
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.UI;

using UnityEngine;
using UnityEngine.EventSystems;

using TMPro;

using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Facebook.Unity;


public class PlayerData
{

}
