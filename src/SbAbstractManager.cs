/*
 * Empty MonoBehaviour base that AudioManager derives from.
 */
using UnityEngine;

public class SbAbstractManager : MonoBehaviour
{
}
