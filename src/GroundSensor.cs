 
/*
 * Keeps a 50-slot history of ground contacts: each collision shifts in a 1, and each poll counts
 * the 1s and now and then shifts in a 0 so old contacts age out.
 */
using UnityEngine;



//接地判定器
public class GroundSensor {
    private static int    sampleCount = 50; //サンプル数
    /// <summary>
    /// Index 0 is the newest sample; a shift moves every slot one index up and drops the oldest at
    /// index 49.
    /// </summary>
    private float[] colPoints = new float[sampleCount];
    private int     tk = 2;

    //初期化
    public void init() {
        for (int i=0; i<sampleCount; i++) {
            colPoints[i] = 0f;
        }
    }

    //接地したら
    public void colided() {
        for (int i=sampleCount-1; i>0; i--) {
            colPoints[i] = colPoints[i-1]; //あえて一つずつ移している
        }
        colPoints[0] = 1f; //そして先頭にONを入れる
        int cnt = 0;
        for (int i=0; i<sampleCount; i++) {
            if (colPoints[i] == 1.0f) cnt +=1;
        }
    }

    public int test() {
        int cnt = 0;
        for (int i=0; i<sampleCount; i++) {
            if (colPoints[i] == 1.0f) cnt +=1;
        }

        // tk starts at 2, so the first 0 is shifted in on the second call and then once every 20
        // calls; the count returned is taken before this shift.
        tk-=1;
        if (tk == 0) {
            tk = 20;
            for (int i=sampleCount-1; i>0; i--) {
                colPoints[i] = colPoints[i-1]; //あえて一つずつ移している
            }
            colPoints[0] = 0f; //そして先頭にOFFを入れる
        }


        return cnt;
    }
}
