/*
 * A scene component, found lazily through Singleton, that copies inspector settings outward:
 * Assign pushes the one-byte-text flag into VGuiLabel's shared static, and AssignForDebug
 * overwrites VConfig fields only with the debug values that are non-empty.
 */
using UnityEngine;
using Calbezo;

internal class VEnvironement : MonoBehaviour
{

	private static VEnvironement _Instance;

	// テキストは全部1バイト文字だよ (一言二言右側もきれる程度はOK)
	public bool AreOneByteCharacters;

	// Debug用 default
	public string DefaultUid = "1";
	public string DefaultDomain = string.Empty;
	public string FirstName = string.Empty;
	public string LastName = string.Empty;

	public static VEnvironement Singleton()
	{
		if (_Instance == null) {
			// The scene search runs only while nothing is cached, and it yields null when no such
			// component exists.
			_Instance = FindObjectOfType(typeof(VEnvironement)) as VEnvironement;
		}
		return _Instance;
	}

	private void Start()
	{
	}

	public void Assign(VConfig config)
	{
		VGuiLabel.AreOneByteCharacters = AreOneByteCharacters;
	}

	public void AssignForDebug(VConfig config)
	{
		if (!string.IsNullOrEmpty(DefaultUid)) {
			config.DlapUid = DefaultUid;
		}
		if (!string.IsNullOrEmpty(DefaultDomain)) {
			config.BaseUrl = DefaultDomain;
		}
		if (!string.IsNullOrEmpty(FirstName)) {
			config.UserFirstName = FirstName;
		}
		if (!string.IsNullOrEmpty(LastName)) {
			config.UserLastName = LastName;
		}
	}
}
