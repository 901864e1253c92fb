/*
 * Makes the chosen language flag available through a static instance, which other scripts read in
 * their Awake.
 */
using UnityEngine;

public class LanguageSelected : MonoBehaviour
{
    public static LanguageSelected instance;

    public bool isRusLanguage;

    private void Awake()
    {
        instance = this;
    }
}
