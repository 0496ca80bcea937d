/*
 * Exposes the list of stage palettes through a static instance that Awake sets.
 */
using UnityEngine;

public class ColorThemes : MonoBehaviour
{

	public static ColorThemes instance;

	public ColorTheme[] _stageColors;


    private void Awake()
    {
        instance = this;
    }
}
