/*
 * Gift card instance that holds a redeem code and looks up its configuration record by ProtoID in
 * the local data bank.
 */
using static CroodsLibs.LocalData;
using UnityEngine;


namespace CroodsLibs
{
    class GiftcardInst : BaseInst
    {
        public static DgtOnGiftcardInstUpdate OnGiftcardInstUpdate;

        public string CardCode = string.Empty;

        public GiftcardInst()
        {
        }

        public GiftcardData MyData
        {
            get
            {
                return LocalDataManager.Instance.DataBank.GiftcardDB[ProtoID];
            }
        }

        public delegate void DgtOnGiftcardInstUpdate(GiftcardInst inst);
    }
}
