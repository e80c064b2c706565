/*
 * Holds one equipment item belonging to a tribe, optionally attached to an avatar through
 * RoleInstID, and applies its two kinds of growth. Upgrade raises Grade by one for the Money price
 * found in the grade-experience table, and only while Grade is below the attached avatar's grade.
 * Evolution swaps ProtoID for the configured next equipment once Grade reaches the required level.
 * Either can skip payment when use_res is false, and each success raises an EquipInfo-specific
 * event followed by OnEquipInstUpdate.
 */
using CroodsLibs;
using System.Collections.Generic;
using UnityEngine;

namespace CroodsLibs {
    public class EquipInst : BaseInst {
        public delegate void DgtOnEquipInstUpdate(EquipInst inst);
        public static EquipInst.DgtOnEquipInstUpdate OnEquipInstUpdate;

        public int Grade;

        public int RoleInstID;

        public EquipInst() : base() {

        }

        /// <summary>
        /// Casts the base Type field to and from the equipment type enum.
        /// </summary>
        public LocalData.EquipType MyType {
            get {
                return (LocalData.EquipType)this.Type;
            }
            set {
                this.Type = (int)value;
            }
        }

        /// <summary>
        /// Returns null when ProtoID has no entry in the equipment table.
        /// </summary>
        public LocalData.EquipData MyData {
            get {
                if (LocalDataManager.Instance.DataBank.EquipDB.ContainsKey(this.ProtoID)) {
                    return LocalDataManager.Instance.DataBank.EquipDB[this.ProtoID];
                }
                return null;
            }
        }

        public AvatarInst MyAvatarInst {
            get {
                return AvatarInfo.Instance.GetAvatarInst(RoleInstID);
            }
        }

        public LocalData.EquipEvolutionData GetEvolutionData() {
            LocalData.EquipEvolutionData ret = null;
            if (LocalDataManager.Instance.DataBank.EquipEvolutionDB.ContainsKey(this.ProtoID)) {
                ret = LocalDataManager.Instance.DataBank.EquipEvolutionDB[this.ProtoID];
            }
            return ret;
        }

        /// <summary>
        /// Evolution keeps the current Grade and changes only ProtoID, so MyData, later evolutions
        /// and upgrade-price lookups follow the new prototype. Resources are spent only when
        /// use_res is true, and a failed payment or missing tribe leaves the item unchanged.
        /// </summary>
        public bool Evolution(bool use_res) {
            bool ret = false;
            LocalData.EquipEvolutionData data = this.GetEvolutionData();
            if (data != null && this.Grade >= data.NeedGrade) {
                if (use_res) {
                    TribeInst tribe = TribeInfo.Instance.GetTribeInst(this.TribeInstID);
                    if (tribe != null && tribe.UseStorage(data.NeedResources)) {
                        ret = true;
                    } else {
                        ret = false;
                    }
                } else {
                    ret = true;
                }
                if (ret) {
                    this.ProtoID = data.NextEquipID;
                    if (EquipInfo.OnEquipInstEvolution != null) {
                        EquipInfo.OnEquipInstEvolution(this);
                    }
                    if (OnEquipInstUpdate != null) {
                        OnEquipInstUpdate(this);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds the row whose NextGrade is one above the current grade, so Grade 4 takes the Money
        /// of the row leading to 5. Returns 0 when no group or row matches.
        /// </summary>
        public int GetUpgradeMoney() {
            int ret = 0;
            LocalData.EquipData data = LocalDataManager.Instance.DataBank.EquipDB[this.ProtoID];
            if (LocalDataManager.Instance.DataBank.EquipGradeExpDB.ContainsKey(data.GradeExpID)) {
                List<LocalData.EquipGradeExpData> list = LocalDataManager.Instance.DataBank.EquipGradeExpDB[data.GradeExpID];
                for (int i=0; i<list.Count; i++) {
                    LocalData.EquipGradeExpData v = list[i];
                    if (v.NextGrade == this.Grade+1) {
                        ret = v.Money;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// False when no avatar is found for RoleInstID.
        /// </summary>
        public bool CanUpgrade() {
            return this.MyAvatarInst != null && this.Grade < this.MyAvatarInst.Grade;
        }

        public bool Upgrade(bool use_res) {
            bool ret = false;
            if (!this.CanUpgrade()) {
                return ret;
            }
            int money = this.GetUpgradeMoney();
            // A price of 0 blocks the upgrade even when use_res is false, so a grade with no
            // priced row above it cannot be passed.
            if (money > 0) {
                if (use_res) {
                    TribeInst tribe = TribeInfo.Instance.GetTribeInst(this.TribeInstID);
                    if (tribe != null && tribe.UseMoney(money)) {
                        ret = true;
                    }
                } else {
                    ret = true;
                }
                if (ret) {
                    this.Grade++;
                    if (EquipInfo.OnEquipInstUpgrade != null) {
                        EquipInfo.OnEquipInstUpgrade(this);
                    }
                    if (OnEquipInstUpdate != null) {
                        OnEquipInstUpdate(this);
                    }
                }
            }
            return ret;
        }
    }
}
