/*
 * Builds a jagged float array of Size1 rows, each a separate zero-filled array of Size2 floats.
 */
using UnityEngine;

internal static class RectangularArrays {
	internal static float[][] ReturnRectangularFloatArray(int Size1, int Size2) {
		float[][] newArray = new float[Size1][];
		for(int array1 = 0; array1 < Size1; array1++){
			newArray[array1] = new float[Size2];
		}        
		return newArray;
	}
}
