/*
 * Holds one stage's colour palette for the helix, platforms, fail, finish, combo, background and
 * ball.
 */
using UnityEngine;

[System.Serializable] 
public class ColorTheme : MonoBehaviour
{
    public Color helixColor;
    public Color solidColor;
    public Color failColor;
    public Color finishColor;
    public Color comboColor;
    public Color backgroundColor;
    public Color ballColor; 
}
