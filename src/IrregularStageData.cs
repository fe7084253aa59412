/*
 * Serializable record pairing a stage number with a name.
 */
using UnityEngine;

[System.Serializable]
public class IrregularStageData{
	public int stage;
	public string name;  
}
