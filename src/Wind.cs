/*
 * Computes a wind vector at any world point from a loaded wind script made of layers. calcWind is
 * meant to run each step: it first finishes any pending script load, then advances the script by
 * the time step. getWindVect turns the point into the wind's frame and adds up each active layer's
 * contribution. Each layer supplies a speed, a vertical angle and a horizontal angle from its
 * curves, plus a per-axis mask. The rotation matrices are stored in fields and overwritten on
 * every call.
 */
using System;
using UnityEngine;

public class Wind
{
    internal float timeSec;
    internal float timeToGust;
    internal float gustLength;
    internal float gustMaxSpeed;
    internal float timeNoGust;
    internal float timeGustOn;
    internal float gustSpeed;
    internal float timeToGustT;
    internal float gustLengthT;
    internal float gustMaxSpeedT;
    internal float timeNoGustT;
    internal float timeGustOnT;
    internal float gustSpeedT;
    internal float timeToTurb;
    internal float turbLength;
    internal float turbMaxSpeed;
    internal float timeNoTurb;
    internal float timeTurbOn;
    internal float turbSpeed;
    /// <summary>
    /// Any nonzero value asks loadWind to reload the script on the next call; zero means nothing is
    /// pending.
    /// </summary>
    public float loadFlag = 0;
    public float oneDeg = Mathf.Deg2Rad;
    public string windPath = "wind";
    public string windScriptName = "SummerDay3";
    public WindScript ws;
    /// <summary>
    /// Multiplies every layer's speed, so 0 silences the wind and 2 doubles it.
    /// </summary>
    public float windCoef = 1.0f;
    private Vector3 windVect = new Vector3(0f, 0f, 0f);
    private Vector3 windVectAbs = new Vector3(0f, 0f, 0f);
    internal Vector3 zeroVect = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Global wind heading in degrees about the Y axis; getWindVect converts it to radians for
    /// rotXYZ.
    /// </summary>
    public float windDir = 0;
    internal Matrix4x4 windRot = Matrix4x4.identity;
    internal Matrix4x4 windRot1 = Matrix4x4.identity;
    internal Matrix4x4 windRot2 = Matrix4x4.identity;
    private Vector3 windVect11 = new Vector3(-10f, -2f, 0.0f);

    public virtual void calcWind(float dt)
    {
        // Loading comes before the update so that a newly requested script is advanced in the same
        // step.
        loadWind();
        if (ws != null)
        {
            ws.update(dt);
        }
    }

    public virtual void loadWind()
    {
        if (loadFlag == 0f)
        {
            return;
        }

        // The flag is cleared and the old script dropped before loading, so a null name leaves ws
        // null and getWindVect returns zero.
        loadFlag = 0;
        ws = null;

        if (windScriptName == null)
        {
            return;
        }

        // The folder comes from WindCurve.windPath, not from this instance's windPath field.
        ws = WindCurve.loadScript(WindCurve.windPath, windScriptName);
    }

    public virtual Vector3 getWindVect(Vector3 pos)
    {
        // A float differs from itself only when it is NaN, so a NaN coordinate gives zero wind.
        if (pos.x != pos.x)
        {
            return zeroVect;
        }

        if (pos.y != pos.y)
        {
            return zeroVect;
        }

        if (pos.z != pos.z)
        {
            return zeroVect;
        }

        if (ws == null)
        {
            return zeroVect;
        }

        if (ws.winDef == null)
        {
            return zeroVect;
        }

        try
        {
            windRot = Matrix4x4.identity;

            // The heading turns the query point into the wind's frame; the summed wind is turned
            // back with the same matrix at the end.
            windRot = rotXYZ(windRot, new Vector3(0f, Mathf.Deg2Rad * windDir, 0f));

            Vector3 dirPos = new Vector3(pos.x, pos.y, pos.z);

            dirPos = windRot.MultiplyPoint(dirPos);

            float distShift = 0f;
            float genSpeed = 0f;
            float verAngle = 0f;
            float horAngle = 0f;
            float angle = 0f;
            float maskX = 1f;
            float maskY = 1f;
            float maskZ = 1f;
            Vector3 windSum = new Vector3(0f, 0f, 0f);
            Vector3 layerWind = new Vector3(0f, 0f, 0f);

            for (int i = 0; i < ws.winDef.Length; i++)
            {
                // Layers with zero general speed are skipped entirely and add nothing.
                if (ws.winDef[i].winGenSpeed != 0f)
                {
                    windRot1 = Matrix4x4.identity;
                    windRot2 = Matrix4x4.identity;

                    windRot2 = rotXYZ(windRot2, ws.winDef[i].windRotVec);
                    Vector3 localPos = new Vector3(dirPos.x, dirPos.y, dirPos.z);
                    localPos.x -= ws.winDef[i].windPos.x;
                    localPos.y -= ws.winDef[i].windPos.y;
                    localPos.z -= ws.winDef[i].windPos.z;

                    // localPos is the point relative to this layer's origin and orientation; only
                    // the masks read it.
                    localPos = windRot2.MultiplyPoint(localPos);

                    distShift = 0f;

                    if (ws.winDef[i].winDist != null)
                    {
                        for (int j = 0; j < ws.winDef[i].winDist.Length; j++)
                        {
                            // The distance shift is read along the wind-frame Z and offsets where
                            // the angle curves are sampled along X.
                            distShift += ws.winDef[i].winDist[j].getValue(dirPos.z);
                        }
                    }

                    distShift *= ws.winDef[i].winDistScale;
                    genSpeed = 0f;

                    if (ws.winDef[i].winGen != null)
                    {
                        for (int k = 0; k < ws.winDef[i].winGen.Length; k++)
                        {
                            // The general speed curves are always sampled at 0, so the speed does
                            // not depend on position.
                            genSpeed += ws.winDef[i].winGen[k].getValue(0f) * ws.winDef[i].winGenSpeed;
                        }
                    }

                    angle = 0f;

                    if (ws.winDef[i].winVer != null)
                    {
                        for (int l = 0; l < ws.winDef[i].winVer.Length; l++)
                        {
                            angle += ws.winDef[i].winVer[l].getValue(dirPos.x + distShift);
                        }
                    }

                    if (ws.winDef[i].winVerClip > 0f)
                    {
                        if (angle > ws.winDef[i].winVerClip)
                        {
                            angle = ws.winDef[i].winVerClip;
                        }

                        if (angle < -ws.winDef[i].winVerClip)
                        {
                            angle = -ws.winDef[i].winVerClip;
                        }

                        // The clipped sum is normalised to -1..1 and then scaled to winVerDeg
                        // converted to radians. Example: clip 2 and a sum of 1 give 0.5, and with
                        // winVerDeg 30 the angle is 15 degrees, about 0.262 rad. A sum of 3 is
                        // clipped to 2 and gives the full 30 degrees.
                        angle /= ws.winDef[i].winVerClip;
                        angle = ws.winDef[i].winVerDeg / 180f * (angle * Mathf.PI);
                    }
                    else
                    {
                        // A clip of zero or less turns off the vertical deflection whatever the
                        // curves return.
                        angle = 0f;
                    }

                    verAngle = angle;
                    angle = 0f;

                    if (ws.winDef[i].winHor != null)
                    {
                        for (int m = 0; m < ws.winDef[i].winHor.Length; m++)
                        {
                            angle += ws.winDef[i].winHor[m].getValue(dirPos.x + distShift);
                        }
                    }

                    if (ws.winDef[i].winHorClip > 0f)
                    {
                        if (angle > ws.winDef[i].winHorClip)
                        {
                            angle = ws.winDef[i].winHorClip;
                        }

                        if (angle < -ws.winDef[i].winHorClip)
                        {
                            angle = -ws.winDef[i].winHorClip;
                        }

                        angle /= ws.winDef[i].winHorClip;
                        angle = ws.winDef[i].winHorDeg / 180f * (angle * Mathf.PI);
                    }
                    else
                    {
                        angle = 0f;
                    }

                    horAngle = angle;
                    // The horizontal angle turns the wind about Y and the vertical angle turns it
                    // about Z, both in radians.
                    Vector3 rot = new Vector3(0f, horAngle, verAngle);
                    maskX = 1f;
                    maskY = 1f;
                    maskZ = 1f;

                    try
                    {
                        // A missing mask entry leaves its factor at 1. If reading a mask fails,
                        // the factors already read are kept and the error is only logged.
                        if (ws.winDef[i].winMask != null)
                        {
                            if (ws.winDef[i].winMask.Length != 0)
                            {
                                maskX = ws.winDef[i].winMask[0].getValue(localPos.x);
                            }

                            if (ws.winDef[i].winMask.Length > 1)
                            {
                                maskY = ws.winDef[i].winMask[1].getValue(localPos.y);
                            }

                            if (ws.winDef[i].winMask.Length > 2)
                            {
                                maskZ = ws.winDef[i].winMask[2].getValue(localPos.z);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.ToString());
                        Debug.Log(e.StackTrace);
                    }

                    // Each layer blows along +X with strength speed × masks × windCoef. It is then
                    // tilted by the layer's own angles and turned into the layer's orientation.
                    layerWind.x = genSpeed * maskX * maskY * maskZ * windCoef;
                    layerWind.y = 0f;
                    layerWind.z = 0f;

                    windRot1 = rotXYZ(windRot1, rot);
                    layerWind = windRot1.MultiplyVector(layerWind);
                    layerWind = windRot2.MultiplyVector(layerWind);
                    windSum += layerWind;
                }
            }

            windSum = windRot.MultiplyVector(windSum);

            return windSum;
        }
        catch (Exception)
        {
            // Any failure while evaluating gives zero wind instead of passing the exception to the
            // caller.
            return zeroVect;
        }
    }

    public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {
        // The third column is used as the forward axis and the second as the up axis.
        return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
    }

    /// <summary>
    /// Angles in vrot are radians and are converted to degrees for Quaternion.Euler. The incoming
    /// matrix is replaced, so the result depends only on vrot. The product is X·Y·Z, so a vector is
    /// turned about Z first, then Y, then X.
    /// </summary>
    public Matrix4x4 rotXYZ(Matrix4x4 m, Vector3 vrot)
    {
        m = Matrix4x4.identity;
        Quaternion rot = default(Quaternion);
        Vector3 scale;

        scale = new Vector3(1f, 1f, 1f);
        Vector3 pos = default(Vector3);
        rot = Quaternion.Euler(vrot.x / Mathf.Deg2Rad, 0f, 0f);
        rot *= Quaternion.Euler(0f, vrot.y / Mathf.Deg2Rad, 0f);
        rot *= Quaternion.Euler(0f, 0f, vrot.z / Mathf.Deg2Rad);

        return Matrix4x4.TRS(pos, rot, scale);
    }

    public virtual void showWindArray(float x, float y, float z, float xStep, float zStep, int xInd, int zInd)
    {
        Vector3 p = default(Vector3);
        // Shifts the start back by half the grid span. Example: xStep 2 and xInd 5 move x back by
        // 5, so samples fall at x-5, x-3, x-1, x+1 and x+3.
        x -= xStep * 0.5f * xInd;
        z -= zStep * 0.5f * zInd;

        for (int i = 0; i < xInd; i++)
        {
            for (int j = 0; j < zInd; j++)
            {
                p.x = x + i * xStep;
                p.y = y;
                p.z = z + j * zStep;
                showWind(p);
            }
        }
    }

    public virtual void showWind(Vector3 p1)
    {
        try
        {
            // Exceptions from sampling or from building the offset point are swallowed.
            Vector3 wind = getWindVect(p1);

            new Vector3(p1.x - wind.x, p1.y - wind.y, p1.z - wind.z);
        }
        catch (Exception)
        {
        }
    }
}
