/*
 * Holds gamepad calibration for four channels and converts it to and from text of five
 * space-separated numbers per channel. Controller.getAxis reads these arrays when ctlConnected is
 * 1. It uses ctlChanName as the input axis name and applies the center, the two coefficients and
 * the direction to the raw value.
 */
using UnityEngine;
using System;

public class ControlerData {
    static int chanCount = 4;

    public int[] ctlChanInd = new int[chanCount];
    public float[] ctlChanDir = new float[chanCount];
    public float[] ctlChanPosCoef = new float[chanCount];
    public float[] ctlChanNegCoef = new float[chanCount];
    public float[] ctlChanCenter = new float[chanCount];
    public string[] ctlChanName = new string[chanCount];
    public float ctlConnected=0;

    public void initCtlChans() {
        for (int i = 0; i < ctlChanInd.Length; i++) {
            ctlChanInd[i] = i;
            ctlChanDir[i] = 1.0f;
            ctlChanPosCoef[i] = 1.0f;
            ctlChanNegCoef[i] = 1.0f;
            ctlChanCenter[i] = 0.0f;
            ctlChanName[i] = "*X" + (i + 1);
        }
    }
    public String getKey() {
        return "GamePadData";
    }
    public void debug() {
        String s = "";
        for (int i = 0; i < chanCount; i++) {
            s = " " + ctlChanInd[i] + " " + ctlChanDir[i] + " " + ctlChanPosCoef[i] + " " + ctlChanNegCoef[i] + " " + ctlChanCenter[i] + " " + ctlChanName[i];
            if (Context.debugFlag)
            Debug.Log("ControlerData[" + i + "]=" + s);
        }
    }
    /// <summary>
    /// Writes index, direction, both coefficients and center for each channel but not the name,
    /// which fromString rebuilds from the index. Four channels give 20 numbers after a leading
    /// space.
    /// </summary>
    public String toString() {
        String s = "";
        for (int i = 0; i < chanCount; i++) {
            s = s + " " + ctlChanInd[i] + " " + ctlChanDir[i] + " " + ctlChanPosCoef[i] + " " + ctlChanNegCoef[i] + " " + ctlChanCenter[i];
        }
        debug();
        return s;
    }
    public void fromString(String s) {
        if (s == null)
            return;
        // A parse failure is only logged, and channels parsed before it keep their new values.
        try {
            s = s.Trim();
            String[] sarr = s.Split(' ');
            // Text with any other token count is ignored, including text where a double space
            // creates an empty token.
            if (sarr.Length == 5 * chanCount) {
                for (int i = 0; i < chanCount; i++) {
                    ctlChanInd[i] = int.Parse(sarr[i * 5]);
                    ctlChanDir[i] = float.Parse(sarr[i * 5 + 1]);
                    ctlChanPosCoef[i] = float.Parse(sarr[i * 5 + 2]);
                    ctlChanNegCoef[i] = float.Parse(sarr[i * 5 + 3]);
                    ctlChanCenter[i] = float.Parse(sarr[i * 5 + 4]);
                }
                for (int i = 0; i < chanCount; i++) {
                    ctlChanName[i] = "X" + (ctlChanInd[i] + 1);
                }
            }
            debug();
        }
        catch (System.Exception ex) {
            Debug.Log(ex.Message);
        }
    }
}
