/*
 * Gives lift and drag coefficients for a wing section from its angle of attack in degrees, by
 * linear interpolation in tables of angle/value pairs. readAirfoils picks one of three built-in
 * 0–90 degree sets by name. Any other name loads a text file, and its eight data lines replace the
 * static 0–180 custom tables through the setters, each pair vetted by checkNumbers.
 * computeLiftCoef and computeDragCoef then fold or split the angle by sign and read the tables
 * chosen by airfoilIndex. The custom tables and the lInd/lData references are static, so every
 * instance shares them.
 */
using UnityEngine;
using System;

public class Airfoil
{

    //==============================================================================
    internal static float[] liftIndex09 = new float[] { 0.0f, 5.0f, 10f, 16f, 20f, 25f, 30f, 45f, 50.0f, 60f, 80f, 90f, };
    internal static float[] liftData09 = new float[] { 0, 0.490f, 0.800f, 0.700f, 0.750f, 0.850f, 1.000f, 1.100f, 1.050f, 0.900f, 0.350f, 0.0000f, };
    internal static float[] liftIndex12 = new float[] { 0.0f, 5.0f, 10f, 12f, 14f, 15f, 17f, 20f, 35f, 40f, 55f, 60f, 90f, };
    internal static float[] liftData12 = new float[] { 0, 0.540f, 0.950f, 1.100f, 0.630f, 0.620f, 0.610f, 0.650f, 1.050f, 1.100f, 1.00f, 0.900f, 0.0000f, };
    internal static float[] liftIndex15 = new float[] { 0.0f, 5.0f, 10f, 14f, 16f, 20f, 22f, 35f, 40f, 45f, 50f, 60f, 90f, };
    internal static float[] liftData15 = new float[] { 0, 0.500f, 1.000f, 1.100f, 0.600f, 0.61f, 0.63f, 0.900f, 1.050f, 1.06f, 1.02f, 0.65f, 0.0000f, };

    internal static float[] dragIndex09 = new float[] { 0.0f, 10.0f, 11f, 20f, 25f, 30f, 50f, 60f, 70f, 80f, 90f, };
    internal static float[] dragData09 = new float[] { 0.00f, 0.02f, 0.110f, 0.300f, 0.400f, 0.600f, 1.300f, 1.500f, 1.70f, 1.80f, 1.81f, };
    internal static float[] dragIndex12 = new float[] { 0.0f, 12f, 14f, 20f, 25f, 60f, 70f, 80f, 90f, };
    internal static float[] dragData12 = new float[] { 0.00f, 0.01f, 0.150f, 0.300f, 0.400f, 1.550f, 1.70f, 1.80f, 1.85f, };
    internal static float[] dragIndex15 = new float[] { 0.0f, 10.0f, 12f, 15f, 17f, 20f, 25f, 50f, 65f, 75f, 90f, };
    internal static float[] dragData15 = new float[] { 0.00f, 0.01f, 0.04f, 0.100f, 0.200f, 0.29f, 0.400f, 1.30f, 1.60f, 1.80f, 1.90f, };
    /// <summary>
    /// Static references that every lookup points at its chosen table before the interpolation loop
    /// reads them.
    /// </summary>
    internal static float[] lInd = liftIndex09;
    internal static float[] lData = liftData09;

    /// <summary>
    /// Per-instance arrays filled from the file's eight data lines in readAirfoils. They stay null
    /// for the built-in names or when a line fails to parse, and the setters negate the
    /// negative-side index arrays in place.
    /// </summary>
    internal float[] liftIndexPos;
    internal float[] liftDataPos;
    internal float[] dragIndexPos;
    internal float[] dragDataPos;
    internal float[] liftIndexNeg;
    internal float[] liftDataNeg;
    internal float[] dragIndexNeg;
    internal float[] dragDataNeg;

    /// <summary>
    /// Default custom tables are the NACA-0009 values from 0 to 90 degrees mirrored about 90 out to
    /// 180, e.g. lift 0.35 at both 80 and 100. Only a file table that passes checkNumbers replaces
    /// them.
    /// </summary>
    internal static float[] customLiftIndex180Pos = new float[] { 0.0f, 5.0f, 10f, 16f, 20f, 25f, 30f, 45f, 50.0f, 60f, 80f, 90f, 100f, 120f, 130f, 135f, 150f, 155f, 160f, 164f, 170f, 175f, 180f };
    internal static float[] customLiftData180Pos = new float[] { 0, 0.490f, 0.800f, 0.700f, 0.750f, 0.850f, 1.000f, 1.100f, 1.050f, 0.900f, 0.350f, 0.0000f, 0.35f, 0.9f, 1.05f, 1.1f, 1f, 0.85f, 0.75f, 0.7f, 0.8f, 0.49f, 0.0000f };
    internal static float[] customDragIndex180Pos = new float[] { 0.0f, 10.0f, 11f, 20f, 25f, 30f, 50f, 60f, 70f, 80f, 90f, 100f, 110f, 120f, 130f, 150f, 155f, 160f, 169f, 170f, 180f };
    internal static float[] customDragData180Pos = new float[] { 0.00f, 0.02f, 0.110f, 0.300f, 0.400f, 0.600f, 1.300f, 1.500f, 1.70f, 1.80f, 1.81f, 1.80f, 1.7f, 1.5f, 1.3f, 0.6f, 0.4f, 0.3f, 0.11f, 0.02f, 0.0000f };

    /// <summary>
    /// Negative-side defaults equal the positive side and keep positive values; getLiftCoefV4
    /// supplies the minus sign for lift, while drag is returned as stored.
    /// </summary>
    internal static float[] customLiftIndex180Neg = new float[] { 0.0f, 5.0f, 10f, 16f, 20f, 25f, 30f, 45f, 50.0f, 60f, 80f, 90f, 100f, 120f, 130f, 135f, 150f, 155f, 160f, 164f, 170f, 175f, 180f };
    internal static float[] customLiftData180Neg = new float[] { 0, 0.490f, 0.800f, 0.700f, 0.750f, 0.850f, 1.000f, 1.100f, 1.050f, 0.900f, 0.350f, 0.0000f, 0.35f, 0.9f, 1.05f, 1.1f, 1f, 0.85f, 0.75f, 0.7f, 0.8f, 0.49f, 0.0000f };
    internal static float[] customDragIndex180Neg = new float[] { 0.0f, 10.0f, 11f, 20f, 25f, 30f, 50f, 60f, 70f, 80f, 90f, 100f, 110f, 120f, 130f, 150f, 155f, 160f, 169f, 170f, 180f };
    internal static float[] customDragData180Neg = new float[] { 0.00f, 0.02f, 0.110f, 0.300f, 0.400f, 0.600f, 1.300f, 1.500f, 1.70f, 1.80f, 1.81f, 1.80f, 1.7f, 1.5f, 1.3f, 0.6f, 0.4f, 0.3f, 0.11f, 0.02f, 0.0000f };

    internal float[] wk;

    /// <summary>
    /// Value 3 selects the custom 180-degree tables; a missing file or an exception while reading
    /// falls back to 1.
    /// </summary>
    private int airfoilIndex = 0; //0-9,1-12,2-15, use custom airfoil

    /// <summary>
    /// Maps the name to a table set. For any name other than the three built-ins it reads name +
    /// ".txt" through FileUtils and parses it. The setters at the end install whatever valid pairs
    /// were read.
    /// </summary>
    public void readAirfoils(String appDataPath, String path, String name)
    {
        try
        {
            if (name == "NACA-0009")
            {
                airfoilIndex = 0;
            }
            else if (name == "NACA-0012")
            {
                airfoilIndex = 1;
            }
            else if (name == "NACA-0015")
            {
                airfoilIndex = 2;
            }
            else
            {
                airfoilIndex = 3;
            }


            if (airfoilIndex == 3)
            {
                String[] text = FileUtils.ReadAllLines(appDataPath, path, name + ".txt");
                // A null read switches to the NACA-0012 tables and returns before the setters, so
                // the custom tables keep their previous contents.
                if (text == null)
                {
                    airfoilIndex = 1;
                    Debug.Log(" read airfoil failed: path=" + path + " name=" + name + ".txt");
                    return;
                }
            
                Debug.Log(" read airfoil lines.length=" + text.Length);
                int lineNumber = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    String line = text[i];
                    Debug.Log("airfoil line["+i+"]" + line);
                    // Lines of two characters or fewer and lines starting with "//" are skipped
                    // and not counted, so blank lines and comments may sit anywhere in the file.
                    if (line.Length <= 2)
                        continue;
                    if (line.Substring(0, 2).Equals("//"))
                    {
                        continue;
                    }

                    lineNumber++;
                    if (lineNumber == 1)
                    {
                        liftIndexPos = loadNumbers(lineNumber, line);
                    }
                    if (lineNumber == 2)
                    {
                        liftDataPos = loadNumbers(lineNumber, line);
                    }
                    if (lineNumber == 3)
                    {
                        dragIndexPos = loadNumbers(lineNumber, line);
                    }
                    if (lineNumber == 4)
                    {
                        dragDataPos = loadNumbers(lineNumber, line);
                    }
                    if (lineNumber == 5)
                    {
                        liftIndexNeg = loadNumbers(lineNumber, line);
                    }
                    if (lineNumber == 6)
                    {
                        liftDataNeg = loadNumbers(lineNumber, line);
                    }
                    if (lineNumber == 7)
                    {
                        dragIndexNeg = loadNumbers(lineNumber, line);
                    }
                    if (lineNumber == 8)
                    {
                        dragDataNeg = loadNumbers(lineNumber, line);
                    }

                }
            }

        }
        catch (Exception e)
        {
            // On an exception the instance uses NACA-0012, but execution still reaches the setters
            // below with whatever arrays were already parsed.
            airfoilIndex = 1;
            Debug.Log(e.Message);
        }


        // Each setter ignores a null or rejected pair, so the defaults survive for built-in names
        // and for bad data; because the tables are static, a valid file changes them for every
        // Airfoil.
        setCustomLift180Pos(liftIndexPos, liftDataPos);
        setCustomDrag180Pos(dragIndexPos, dragDataPos);
        setCustomLift180Neg(liftIndexNeg, liftDataNeg);
        setCustomDrag180Neg(dragIndexNeg, dragDataNeg);

        if (liftDataPos != null)
        {
            Debug.Log("jaldeBexWing: readAirfoil data ended liftDataPos[0]=" + liftDataPos[0]);
        }
    }


    /// <summary>
    /// Validates the pair and copies it into new arrays that replace the static positive-side lift
    /// table, so later changes to the caller's arrays do not reach it.
    /// </summary>
    public void setCustomLift180Pos(float[] index, float[] data)
    {

        if (index != null && data != null)
        {
            // Through ref, checkNumbers nulls both references when any rule fails, which the two
            // returns below detect.
            checkNumbers(ref index, ref data);
            if (index == null) return;
            if (data == null) return;

            customLiftIndex180Pos = new float[index.Length];
            customLiftData180Pos = new float[index.Length];
            for (int t = 0; t < index.Length; t++)
            {
                customLiftIndex180Pos[t] = index[t];
                customLiftData180Pos[t] = data[t];
            }
        }
    }

    /// <summary>
    /// Same steps as setCustomLift180Pos, for the positive-side drag table.
    /// </summary>
    public void setCustomDrag180Pos(float[] index, float[] data)
    {

        if (index != null && data != null)
        {
            checkNumbers(ref index, ref data);
            if (index == null) return;
            if (data == null) return;

            customDragIndex180Pos = new float[index.Length];
            customDragData180Pos = new float[index.Length];
            for (int t = 0; t < index.Length; t++)
            {
                customDragIndex180Pos[t] = index[t];
                customDragData180Pos[t] = data[t];
            }
        }

    }

    public void setCustomLift180Neg(float[] index, float[] data)
    {

        if (index != null && data != null)
        {
            // The file gives negative-side angles (0 to -180) and lift with their signs; both are
            // negated here, so the angles rise to 180 as checkNumbers asks, and the caller's arrays
            // are changed in place.
            for (int t = 0; t < index.Length; t++)
            {
                index[t] = -index[t];
                data[t] = -data[t];
            }


            checkNumbers(ref index, ref data);

            if (index == null) return;
            if (data == null) return;
            customLiftIndex180Neg = new float[index.Length];
            customLiftData180Neg = new float[index.Length];
            for (int t = 0; t < index.Length; t++)
            {
                customLiftIndex180Neg[t] = index[t];
                customLiftData180Neg[t] = data[t];
            }
        }


    }
    /// <summary>
    /// Only the angles are negated (e.g. -30 becomes 30) so they rise from 0 to 180; the drag
    /// values keep their signs, because getDragCoefV4 returns them without a sign flip. The
    /// caller's index array is changed in place.
    /// </summary>
    public void setCustomDrag180Neg(float[] index, float[] data)
    {

        if (index != null && data != null)
        {
            for (int t = 0; t < index.Length; t++)
            {
                index[t] = -index[t];
            }

            checkNumbers(ref index, ref data);

            if (index == null) return;
            if (data == null) return;
            customDragIndex180Neg = new float[index.Length];
            customDragData180Neg = new float[index.Length];
            for (int t = 0; t < index.Length; t++)
            {
                customDragIndex180Neg[t] = index[t];
                customDragData180Neg[t] = data[t];
            }
        }

    }


    /// <summary>
    /// A rejected table comes back as null in both arrays, so the setter keeps its default.
    /// </summary>
    private void checkNumbers(ref float[] index, ref float[] data)
    {
        if (index == null)
        {
            data = null;
            return;
        }
        if (data == null)
        {
            index = null;
            return;
        }
        if (index.Length != data.Length)
        {
            index = null;
            data = null;
            return;
        }


        // Each angle before the last must be a whole number and strictly below the next: {0, 10,
        // 10, 180} fails at 10 >= 10, and {0, 7.5, 180} fails because 7.5 is not whole.
        for (int t = 0; t < index.Length; t++)
        {
            if (t < index.Length - 1)
            {
                if (index[t] >= index[t + 1])
                {
                    index = null;
                    data = null;
                    return;
                }

                if ((int)(index[t]) != index[t])
                {
                    index = null;
                    data = null;
                    return;
                }

            }
        }


        // The table must span exactly 0 to 180 degrees, so any lookup angle from 0 upward has a
        // table entry at or below it for interpolation.
        if (index[0] != 0 || index[index.Length - 1] != 180)
        {
            index = null;
            data = null;
            return;
        }
    }

    /// <summary>
    /// Splits on spaces only, dropping empty pieces, and parses each piece as a float, e.g. "0  5
    /// 10" gives {0, 5, 10}. One bad piece logs its 1-based position and makes the whole line null.
    /// </summary>
    internal virtual float[] loadNumbers(int linenum, string s)
    {
        float[] data = null;
        char[] ch = new char[1] { ' ' };
        string[] sa = s.Split(ch, System.StringSplitOptions.RemoveEmptyEntries);

        data = new float[sa.Length];
        for (int t = 0; t < sa.Length; t++)
        {
            try
            {
                // Read with a decimal point, whatever the device locale.
                data[t] = float.Parse(sa[t], System.Globalization.CultureInfo.InvariantCulture);

            }
            catch (Exception e)
            {
                Debug.Log("Airfoil: line " + linenum + " incorrect element, number=" + (t + 1));
                return null;
            }
        }
        return data;
    }



    /// <summary>
    /// Clamps type to 0..3 and angle to 0..90, then finds the first table angle above the input and
    /// interpolates from the entry before it. For NACA-0009 at 7.5 degrees, between (5, 0.49) and
    /// (10, 0.80) the slope is 0.062, giving 0.49 + 2.5 × 0.062 = 0.645.
    /// </summary>
    public float getLiftCoefV3(float angle, int type) // angle in degree
    {
        if (type < 0) type = 0;
        if (type > 3) type = 3;
        if (type == 0)
        {
            lInd = liftIndex09;
            lData = liftData09;
        }
        else if (type == 1)
        {
            lInd = liftIndex12;
            lData = liftData12;
        }
        else if (type == 2)
        {
            lInd = liftIndex15;
            lData = liftData15;
        }
        if (angle < 0)
        {
            angle = 0;
        }
        if (angle > 90)
        {
            angle = 90;
        }
        float f = 0;
        // Every table starts at 0 and the angle is at least 0, so the first match has t >= 1 and t
        // - 1 is valid. An angle of exactly 90 matches nothing and returns the initial 0, which
        // equals the last entry of each built-in lift table.
        for (int t = 0; t < lInd.Length; t++)
        {
            if (angle < lInd[t])
            {
                float cf = (lData[t] - lData[t - 1]) / (lInd[t] - lInd[t - 1]);
                f = lData[t - 1] + (angle - lInd[t - 1]) * cf;
                return f;
            }
        }
        return f;
    }

    /// <summary>
    /// A negative angle reads the negative-side table at its absolute value, and the result is
    /// negated, so with the default tables -7.5 degrees gives -0.645. A file table, stored positive
    /// by setCustomLift180Neg, thus comes back with its original sign.
    /// </summary>
    public float getLiftCoefV4(float angle, int type) // angle in degree
    {
        if (type < 0) type = 0;
        if (type > 3) type = 3;

        lInd = customLiftIndex180Pos;
        lData = customLiftData180Pos;
        float sign = 1;
        if (angle < 0)
        {
            sign = -1;
            angle = -angle;
            lInd = customLiftIndex180Neg;
            lData = customLiftData180Neg;
        }
        if (angle < 0)
        {
            angle = 0;
        }
        if (angle > 180)
        {
            angle = 180;
        }
        float f = 0;
        for (int t = 0; t < lInd.Length; t++)
        {
            if (angle < lInd[t])
            {
                float cf = (lData[t] - lData[t - 1]) / (lInd[t] - lInd[t - 1]);
                f = lData[t - 1] + (angle - lInd[t - 1]) * cf;
                return f * sign;
            }
        }
        return f * sign;
    }

    /// <summary>
    /// Uses the same clamping and interpolation as getLiftCoefV3. For NACA-0012 at 13 degrees,
    /// between (12, 0.01) and (14, 0.15), the result is 0.01 + 1 × 0.07 = 0.08.
    /// </summary>
    public float getDragCoefV3(float angle, int type)
    {
        if (type < 0) type = 0;
        if (type > 3) type = 3;
        if (type == 0)
        {
            lInd = dragIndex09;
            lData = dragData09;
            if (angle < 0)
            {
                angle = 0;
            }
            if (angle > 90)
            {
                angle = 90;
            }
        }
        else if (type == 1)
        {
            lInd = dragIndex12;
            lData = dragData12;
            if (angle < 0)
            {
                angle = 0;
            }
            if (angle > 90)
            {
                angle = 90;
            }
        }
        else if (type == 2)
        {
            lInd = dragIndex15;
            lData = dragData15;
            if (angle < 0)
            {
                angle = 0;
            }
            if (angle > 90)
            {
                angle = 90;
            }
        }
        float f = 0;
        for (int t = 0; t < lInd.Length; t++)
        {
            if (angle < lInd[t])
            {
                float cf = (lData[t] - lData[t - 1]) / (lInd[t] - lInd[t - 1]);
                f = lData[t - 1] + (angle - lInd[t - 1]) * cf;
                return f;
            }
        }
        return f;
    }

    /// <summary>
    /// A negative angle reads the negative-side table at its absolute value, and the result keeps
    /// the table's sign, since drag is not flipped with the angle.
    /// </summary>
    public float getDragCoefV4(float angle, int type)
    {
        if (type < 0) type = 0;
        if (type > 3) type = 3;

        lInd = customDragIndex180Pos;
        lData = customDragData180Pos;
        if (angle < 0)
        {
            angle = -angle;
            lInd = customDragIndex180Neg;
            lData = customDragData180Neg;
            if (angle < 0)
            {
                angle = 0;
            }
            if (angle > 180)
            {
                angle = 180;
            }
        }

        float f = 0;
        for (int t = 0; t < lInd.Length; t++)
        {
            if (angle < lInd[t])
            {
                float cf = (lData[t] - lData[t - 1]) / (lInd[t] - lInd[t - 1]);
                f = lData[t - 1] + (angle - lInd[t - 1]) * cf;
                return f;
            }
        }
        return f;
    }


    /// <summary>
    /// Custom sections go straight to getLiftCoefV4 with the signed angle. Built-in tables cover
    /// only 0..90, so angles beyond ±90 are shifted by 180 and read at their absolute value, with
    /// the sign taken from the original angle. For NACA-0009, 120 becomes -60, then 60, giving lift
    /// 0.9; -120 becomes 60, giving -0.9.
    /// </summary>
    public float computeLiftCoef(float alfaDeg)
    {

        int t = airfoilIndex;

        if (t == 3)
        {
            return getLiftCoefV4(alfaDeg, t);
        }

        float angle = alfaDeg;

        if (alfaDeg > 90.0f)
        {
            angle = -180f + alfaDeg;
        }
        else if (alfaDeg < -90.0f)
        {
            angle = 180f + alfaDeg;
        }

        float answer = getLiftCoefV3(Math.Abs(angle), t);

        if (alfaDeg < 0)
        {
            answer = -answer;
        }
        return answer;
    }

    /// <summary>
    /// Drag counterpart of computeLiftCoef, with the lookups written out inline. Built-in sections
    /// fold the angle into 0..90 without a sign, e.g. 150 becomes -30 then 30, which reads 0.6 from
    /// the NACA-0009 drag table. Custom sections keep the signed angle and pick the positive or
    /// negative table by its sign.
    /// </summary>
    public float computeDragCoef(float angle)
    {
        int t = airfoilIndex;

        if (t != 3)
        {
            if (angle > 90.0f)
            {
                angle = -180f + angle;
            }
            else if (angle < -90.0f)
            {
                angle = 180f + angle;
            }
            if (angle < 0)
                angle = -angle;
        }

        if (t == 0)
        {
            lInd = dragIndex09;
            lData = dragData09;
            if (angle < 0)
            {
                angle = 0;
            }
            if (angle > 90)
            {
                angle = 90;
            }
        }
        else if (t == 1)
        {
            lInd = dragIndex12;
            lData = dragData12;
            if (angle < 0)
            {
                angle = 0;
            }
            if (angle > 90)
            {
                angle = 90;
            }
        }
        else if (t == 2)
        {
            lInd = dragIndex15;
            lData = dragData15;
            if (angle < 0)
            {
                angle = 0;
            }
            if (angle > 90)
            {
                angle = 90;
            }
        }
        else
        {
            lInd = customDragIndex180Pos;
            lData = customDragData180Pos;
            if (angle < 0)
            {
                angle = -angle;
                lInd = customDragIndex180Neg;
                lData = customDragData180Neg;
                if (angle < 0)
                {
                    angle = 0;
                }
                if (angle > 180)
                {
                    angle = 180;
                }
            }
        }
        float f = 0;
        for (int t1 = 0; t1 < lInd.Length; t1++)
        {
            if (angle < lInd[t1])
            {
                float cf = (lData[t1] - lData[t1 - 1]) / (lInd[t1] - lInd[t1 - 1]);
                f = lData[t1 - 1] + (angle - lInd[t1 - 1]) * cf;
                return f;
            }
        }
        return f;
    }

    /// <summary>
    /// Returns 0, 1 or 2 for a built-in set, or 3 for the custom tables, as last set by
    /// readAirfoils.
    /// </summary>
    public int getAirfoilIndex()
    {
        return airfoilIndex;
    }



}
