/*
 * Builds a stacked bar with one sprite per value. Each sprite is sized to its fraction of maxWidth
 * (0.25 of 400 gives 100), and each gets a depth one lower than the previous, starting from
 * startLvl. If the two lists differ in size, nothing is created.
 */
using UnityEngine;
using CroodsLibs;

public class ProgressBarAddValue : MonoBehaviour
{
    public GameObject PrefabFgList;
    public GameObject Root;

    void Start ()
    {
    }

    public void Create(BetterList<string> curPicNameList, BetterList<float> curValueList, int startLvl, int maxWidth)
    {
        if (curPicNameList.size == curValueList.size)
        {
            for (int i = 0; i < curValueList.size; i++)
            {
                GameObject tempgo = Common.CreateObject(PrefabFgList, Root);
                tempgo.GetComponent<UISprite>().spriteName = curPicNameList[i];
                tempgo.GetComponent<UISprite>().width = (int)(maxWidth * curValueList[i]);
                tempgo.GetComponent<UISprite>().depth = startLvl;
                startLvl--;
            }

        }

    }
}
