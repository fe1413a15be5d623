/*
 * Selection strategies a computer opponent can be set to use.
 */
using UnityEngine;

public enum ComputerBrainMode
{ 
    BEST,
    SECOND,
    RANDOM,
    FIRST
}
