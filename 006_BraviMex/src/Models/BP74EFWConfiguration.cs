/*
 * Keeps a set of on/off selections, edited through properties, and mirrors them into one 32-bit
 * word, BitFlags, with one bit per FwUBitFlgs member. Each selection setter stores its value
 * through SetPropertyValue and then sets or clears its bit through UpdateBitFlag. Choosing BMC or
 * any PMU forces XMC4400 and XMC1404 on. The CanConfigure properties, writable only inside the
 * assembly, decide what SelectAll and SelectModules may turn on; PMUs that are not configurable
 * are forced off. Set the CanConfigure and IsPmuSelectionExclusive values before using SelectAll
 * or the PMU setters, because those setters read them at the moment they run.
 */
using System;
using System.Runtime.CompilerServices;
using Applications.Core;

namespace BraviMex.Models
{
    public class BP74EFWConfiguration : ObservableObject
    {
        /// <summary>
        /// Single entry point the setters use to write one bit, so a property and its bit always
        /// move together: true goes to SetBitFlag, false goes to ClearBitFlag.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] private void UpdateBitFlag(FwUBitFlgs flag, bool isSet) { if (isSet) { SetBitFlag (flag); } else { ClearBitFlag (flag); } }
        /// <summary>
        /// The enum value is used as a bit index. For a member whose value is 3, the mask is 1U
        /// &lt;&lt; 3 = 8, and AND with ~8 (0xFFFFFFF7) clears only that bit and keeps the other
        /// 31.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] private void ClearBitFlag(FwUBitFlgs flag) => BitFlags &= ~(1U << (int)flag);
        /// <summary>
        /// C# masks a uint shift count to its low five bits, so only enum values 0 to 31 map to
        /// distinct bits; a value of 33 would land on bit 1.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] private void SetBitFlag(FwUBitFlgs flag) => BitFlags |=  1U << (int)flag;

        private UInt32 _bitFlags;

        /// <summary>
        /// Unlike the selection setters, this setter writes the field directly rather than through
        /// SetPropertyValue. SetBitFlag and ClearBitFlag do their read-modify-write through this
        /// property.
        /// </summary>
        public UInt32 BitFlags { [MethodImpl (MethodImplOptions.NoInlining)] get => _bitFlags; [MethodImpl (MethodImplOptions.NoInlining)] set => _bitFlags = value; }

        private string _fwFilePath;

        /// <summary>
        /// Plain stored value with no bit in BitFlags and no effect on the other selections.
        /// </summary>
        public string FWFilePath { [MethodImpl (MethodImplOptions.NoInlining)] get => _fwFilePath; [MethodImpl (MethodImplOptions.NoInlining)] set => SetPropertyValue (ref _fwFilePath, value); }

        private Boolean _bmc;

        /// <summary>
        /// BMC has no bit of its own. Its only effect on BitFlags comes from forcing XMC4400 and
        /// XMC1404, which set their own bits.
        /// </summary>
        public Boolean BMC
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmc;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmc, value);
                // Both XMC selections are forced on even when BMC is being cleared. SelectAll
                // relies on its own final XMC writes to turn them off again.
                XMC4400 = true;
                XMC1404 = true;
            }
        }

        private Boolean _selectAll;

        /// <summary>
        /// An option to select/unselect all the available options at once.
        /// </summary>
        public Boolean SelectAll
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _selectAll;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                // Update 'SelectAll' when fn called.
                SetPropertyValue (ref _selectAll, value);

                // Select or Deselect the BMC and PMU options
                SelectModules (value);

                // The first SelectModules call has already applied value to every configurable
                // module. This branch covers BMC plus at least one PMU, and adds the BMUs and PDE.
                // Example: value true, PMU3 not configurable but currently on, PMU1 configurable.
                // The first SelectModules clears PMU3, which clears all BMUs and PDE.
                // SelectBmus(true) turns them back on. The second SelectModules finds PMU3 already
                // off, so it does not clear them again, and PDE ends true.
                if (CanConfigureBMC)
                {
                    if (CanConfigurePMU1 || CanConfigurePMU2 || CanConfigurePMU3 ||
                        CanConfigurePMU4 || CanConfigurePMU5 || CanConfigurePMU6 ||
                        CanConfigurePMU7)
                    {
                        // The order matters here. Calling SelectModules after SelectBmus means any
                        // clearing of BMUs caused by a locked PMU happens before the BMUs are
                        // reapplied, not after.
                        SelectBmus (value);

                        // Select or Deselect the PMU options
                        SelectModules (value);

                        if (PDE != value) { PDE = value; }
                    }
                }

                // If only BMC is configurable, update BMC.
                if (CanConfigureBMC &&
                    !CanConfigurePMU1 && !CanConfigurePMU2 && !CanConfigurePMU3 &&
                    !CanConfigurePMU4 && !CanConfigurePMU5 && !CanConfigurePMU6 &&
                    !CanConfigurePMU7)
                {
                    // SelectModules has normally set BMC already, so the inequality check usually
                    // skips this write. When no module at all is configurable, neither branch
                    // runs, and BMUs and PDE keep their old values.
                    if (BMC != value) { BMC = value; }
                }
                // If BMC is not configurable, update the PMU related options.
                else if (!CanConfigureBMC)
                {
                    // If a PMU is configurable, update the BMUs and PDE
                    if (CanConfigurePMU1 || CanConfigurePMU2 || CanConfigurePMU3 ||
                        CanConfigurePMU4 || CanConfigurePMU5 || CanConfigurePMU6 ||
                        CanConfigurePMU7)
                    {
                        SelectBmus (value);

                        // Select or Deselect the PMU options
                        SelectModules (value);

                        if (PDE != value) { PDE = value; }
                    }
                }

                // These writes must stay last. Every BMC or PMU write above forced both XMC
                // selections on, so with value false this is the only step that leaves them off.
                // Example: SelectAll = false with BMC and PMU2 configurable ends with every bit of
                // BitFlags cleared.
                if (XMC4400 != value) { XMC4400 = value; }
                if (XMC1404 != value) { XMC1404 = value; }
            }
        }

        /// <summary>
        /// Applies one on/off value to BMC and PMU1 through PMU7. A configurable module receives
        /// selected. A non-configurable module that is currently on is forced off. Each write is
        /// skipped when the value already matches, so the setters and their forced XMC writes run
        /// only on a real change.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        private void SelectModules(Boolean selected)
        {
            // Becomes true only when a non-configurable PMU had to be switched off. Forcing BMC
            // off does not set it.
            Boolean pmu_to_clear = false;
            if (CanConfigureBMC)
            {
                // BMC does not take part in pmu_to_clear; switching it off touches neither the
                // BMUs nor PDE.
                if (BMC != selected) { BMC = selected; }
            }
            else if (!CanConfigureBMC && BMC) { BMC = false; }

            if (CanConfigurePMU1)
            {
                if (PMU1 != selected) { PMU1 = selected; }
            }
            else if (!CanConfigurePMU1 && PMU1) { PMU1 = false; pmu_to_clear = true; }

            if (CanConfigurePMU2)
            {
                if (PMU2 != selected) { PMU2 = selected; }
            }
            else if (!CanConfigurePMU2 && PMU2) { PMU2 = false; pmu_to_clear = true; }

            if (CanConfigurePMU3)
            {
                if (PMU3 != selected) { PMU3 = selected; }
            }
            else if (!CanConfigurePMU3 && PMU3) { PMU3 = false; pmu_to_clear = true; }

            if (CanConfigurePMU4)
            {
                if (PMU4 != selected) { PMU4 = selected; }
            }
            else if (!CanConfigurePMU4 && PMU4) { PMU4 = false; pmu_to_clear = true; }

            if (CanConfigurePMU5)
            {
                if (PMU5 != selected) { PMU5 = selected; }
            }
            else if (!CanConfigurePMU5 && PMU5) { PMU5 = false; pmu_to_clear = true; }

            if (CanConfigurePMU6)
            {
                if (PMU6 != selected) { PMU6 = selected; }
            }
            else if (!CanConfigurePMU6 && PMU6) { PMU6 = false; pmu_to_clear = true; }

            if (CanConfigurePMU7)
            {
                if (PMU7 != selected) { PMU7 = selected; }
            }
            else if (!CanConfigurePMU7 && PMU7) { PMU7 = false; pmu_to_clear = true; }

            // Once any locked PMU was removed, every BMU and PDE is cleared, whatever selected is.
            // Clearing here runs after all seven PMUs are checked, so it happens once even if
            // several were locked.
            if (pmu_to_clear)
            {
                SelectBmus (false);
                // Written unconditionally, unlike the guarded writes above, so the PDE setter and
                // its bit update run even when PDE is already false.
                PDE = false;
            }
        }

        /// <summary>
        /// Sets all fifteen BMU selections to one value. The inequality check skips setters whose
        /// value already matches; each setter that runs updates its own bit.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        private void SelectBmus(Boolean selected)
        {
            if (BMU1 != selected) { BMU1 = selected; }
            if (BMU2 != selected) { BMU2 = selected; }
            if (BMU3 != selected) { BMU3 = selected; }
            if (BMU4 != selected) { BMU4 = selected; }
            if (BMU5 != selected) { BMU5 = selected; }
            if (BMU6 != selected) { BMU6 = selected; }
            if (BMU7 != selected) { BMU7 = selected; }
            if (BMU8 != selected) { BMU8 = selected; }
            if (BMU9 != selected) { BMU9 = selected; }
            if (BMU10 != selected) { BMU10 = selected; }
            if (BMU11 != selected) { BMU11 = selected; }
            if (BMU12 != selected) { BMU12 = selected; }
            if (BMU13 != selected) { BMU13 = selected; }
            if (BMU14 != selected) { BMU14 = selected; }
            if (BMU15 != selected) { BMU15 = selected; }
        }

        private Boolean _xmc4400;

        public Boolean XMC4400
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _xmc4400;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _xmc4400, value);
                // Keeps the XMC4400 bit equal to the property on every write, including the forced
                // writes from the BMC and PMU setters.
                UpdateBitFlag (FwUBitFlgs.XMC4400, value);
            }
        }

        private Boolean _xmc1404;

        public Boolean XMC1404
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _xmc1404;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _xmc1404, value);
                UpdateBitFlag (FwUBitFlgs.XMC1404, value);
            }
        }

        private Boolean _pmu1;

        public Boolean PMU1
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _pmu1;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                // The steps run in a fixed order: store the value, clear all PMU bits when
                // exclusive, then write this PMU's bit. If ClearExclusivePmuFlags ran after
                // UpdateBitFlag, it would erase the bit just set.
                SetPropertyValue (ref _pmu1, value);
                ClearExclusivePmuFlags();
                UpdateBitFlag (FwUBitFlgs.PMU1, value);
                // XMC1404 and XMC4400 are forced on even when the PMU is being switched off, the
                // same as in the BMC setter.
                XMC1404 = true;
                XMC4400 = true;
            }
        }

        /// <summary>
        /// When IsPmuSelectionExclusive is true, clears all seven PMU bits so the PMU setter that
        /// calls this leaves only its own bit set. Only BitFlags changes. The other PMU properties
        /// keep their stored values, so a property can read true while its bit is clear.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        private void ClearExclusivePmuFlags()
        {
            if (IsPmuSelectionExclusive)
            {
                // All seven bits are cleared, including the caller's own bit. The calling setter
                // writes its own bit again right afterwards.
                UpdateBitFlag (FwUBitFlgs.PMU1, false);
                UpdateBitFlag (FwUBitFlgs.PMU2, false);
                UpdateBitFlag (FwUBitFlgs.PMU3, false);
                UpdateBitFlag (FwUBitFlgs.PMU4, false);
                UpdateBitFlag (FwUBitFlgs.PMU5, false);
                UpdateBitFlag (FwUBitFlgs.PMU6, false);
                UpdateBitFlag (FwUBitFlgs.PMU7, false);
            }
        }

        private Boolean _pmu2;

        public Boolean PMU2
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _pmu2;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _pmu2, value);
                ClearExclusivePmuFlags();
                UpdateBitFlag (FwUBitFlgs.PMU2, value);
                XMC1404 = true;
                XMC4400 = true;
            }
        }

        private Boolean _pmu3;

        public Boolean PMU3
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _pmu3;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _pmu3, value);
                ClearExclusivePmuFlags();
                UpdateBitFlag (FwUBitFlgs.PMU3, value);
                XMC1404 = true;
                XMC4400 = true;
            }
        }

        private Boolean _pmu4;

        public Boolean PMU4
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _pmu4;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _pmu4, value);
                ClearExclusivePmuFlags();
                UpdateBitFlag (FwUBitFlgs.PMU4, value);
                XMC1404 = true;
                XMC4400 = true;
            }
        }

        private Boolean _pmu5;

        public Boolean PMU5
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _pmu5;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _pmu5, value);
                ClearExclusivePmuFlags();
                UpdateBitFlag (FwUBitFlgs.PMU5, value);
                XMC1404 = true;
                XMC4400 = true;
            }
        }

        private Boolean _pmu6;

        public Boolean PMU6
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _pmu6;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _pmu6, value);
                ClearExclusivePmuFlags();
                UpdateBitFlag (FwUBitFlgs.PMU6, value);
                XMC1404 = true;
                XMC4400 = true;
            }
        }

        private Boolean _pmu7;

        public Boolean PMU7
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _pmu7;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _pmu7, value);
                ClearExclusivePmuFlags();
                UpdateBitFlag (FwUBitFlgs.PMU7, value);
                XMC1404 = true;
                XMC4400 = true;
            }
        }

        /// <summary>
        /// BMU1 through BMU15 each mirror into the FwUBitFlgs member with the same number written
        /// with two digits, BMU01 to BMU15. They have no side effects on the other selections.
        /// </summary>
        private Boolean _bmu1;

        public Boolean BMU1
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu1;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu1, value);
                UpdateBitFlag (FwUBitFlgs.BMU01, value);
            }
        }

        private Boolean _bmu2;

        public Boolean BMU2
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu2;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu2, value);
                UpdateBitFlag (FwUBitFlgs.BMU02, value);
            }
        }

        private Boolean _bmu3;

        public Boolean BMU3
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu3;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu3, value);
                UpdateBitFlag (FwUBitFlgs.BMU03, value);
            }
        }

        private Boolean _bmu4;

        public Boolean BMU4
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu4;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu4, value);
                UpdateBitFlag (FwUBitFlgs.BMU04, value);
            }
        }

        private Boolean _bmu5;

        public Boolean BMU5
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu5;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu5, value);
                UpdateBitFlag (FwUBitFlgs.BMU05, value);
            }
        }

        private Boolean _bmu6;

        public Boolean BMU6
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu6;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu6, value);
                UpdateBitFlag (FwUBitFlgs.BMU06, value);
            }
        }

        private Boolean _bmu7;

        public Boolean BMU7
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu7;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu7, value);
                UpdateBitFlag (FwUBitFlgs.BMU07, value);
            }
        }

        private Boolean _bmu8;

        public Boolean BMU8
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu8;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu8, value);
                UpdateBitFlag (FwUBitFlgs.BMU08, value);
            }
        }

        private Boolean _bmu9;

        public Boolean BMU9
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu9;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu9, value);
                UpdateBitFlag (FwUBitFlgs.BMU09, value);
            }
        }

        private Boolean _bmu10;

        public Boolean BMU10
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu10;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu10, value);
                UpdateBitFlag (FwUBitFlgs.BMU10, value);
            }
        }

        private Boolean _bmu11;

        public Boolean BMU11
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu11;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu11, value);
                UpdateBitFlag (FwUBitFlgs.BMU11, value);
            }
        }

        private Boolean _bmu12;

        public Boolean BMU12
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu12;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu12, value);
                UpdateBitFlag (FwUBitFlgs.BMU12, value);
            }
        }

        private Boolean _bmu13;

        public Boolean BMU13
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu13;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu13, value);
                UpdateBitFlag (FwUBitFlgs.BMU13, value);
            }
        }

        private Boolean _bmu14;

        public Boolean BMU14
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu14;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu14, value);
                UpdateBitFlag (FwUBitFlgs.BMU14, value);
            }
        }

        private Boolean _bmu15;

        public Boolean BMU15
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _bmu15;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _bmu15, value);
                UpdateBitFlag (FwUBitFlgs.BMU15, value);
            }
        }

        private Boolean _pde;

        /// <summary>
        /// SelectModules clears PDE whenever a locked PMU is removed, and SelectAll sets it only
        /// when at least one PMU is configurable.
        /// </summary>
        public Boolean PDE
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _pde;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _pde, value);
                UpdateBitFlag (FwUBitFlgs.PDE, value);
            }
        }

        private Boolean _config;

        /// <summary>
        /// The property is named Config, but its bit is the FwUBitFlgs.CAL member. Neither
        /// SelectAll nor SelectModules touches it.
        /// </summary>
        public Boolean Config
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get => _config;

            [MethodImpl (MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue (ref _config, value);
                UpdateBitFlag (FwUBitFlgs.CAL, value);
            }
        }

        private Boolean _canConfigureBmc;

        /// <summary>
        /// Writable only inside the assembly. When false, SelectModules forces BMC off, and
        /// SelectAll never turns it on.
        /// </summary>
        public Boolean CanConfigureBMC { [MethodImpl(MethodImplOptions.NoInlining)] get => _canConfigureBmc; [MethodImpl(MethodImplOptions.NoInlining)] internal set => SetPropertyValue(ref _canConfigureBmc, value); }

        private Boolean _canConfigurePmu1;

        public Boolean CanConfigurePMU1 { [MethodImpl(MethodImplOptions.NoInlining)] get => _canConfigurePmu1; [MethodImpl(MethodImplOptions.NoInlining)] internal set => SetPropertyValue(ref _canConfigurePmu1, value); }

        private Boolean _canConfigurePmu2;

        public Boolean CanConfigurePMU2 { [MethodImpl(MethodImplOptions.NoInlining)] get => _canConfigurePmu2; [MethodImpl(MethodImplOptions.NoInlining)] internal set => SetPropertyValue(ref _canConfigurePmu2, value); }

        private Boolean _canConfigurePmu3;

        public Boolean CanConfigurePMU3 { [MethodImpl(MethodImplOptions.NoInlining)] get => _canConfigurePmu3; [MethodImpl(MethodImplOptions.NoInlining)] internal set => SetPropertyValue(ref _canConfigurePmu3, value); }

        private Boolean _canConfigurePmu4;

        public Boolean CanConfigurePMU4 { [MethodImpl(MethodImplOptions.NoInlining)] get => _canConfigurePmu4; [MethodImpl(MethodImplOptions.NoInlining)] internal set => SetPropertyValue(ref _canConfigurePmu4, value); }

        private Boolean _canConfigurePmu5;

        public Boolean CanConfigurePMU5 { [MethodImpl(MethodImplOptions.NoInlining)] get => _canConfigurePmu5; [MethodImpl(MethodImplOptions.NoInlining)] internal set => SetPropertyValue(ref _canConfigurePmu5, value); }

        private Boolean _canConfigurePmu6;

        public Boolean CanConfigurePMU6 { [MethodImpl(MethodImplOptions.NoInlining)] get => _canConfigurePmu6; [MethodImpl(MethodImplOptions.NoInlining)] internal set => SetPropertyValue(ref _canConfigurePmu6, value); }

        private Boolean _canConfigurePmu7;

        /// <summary>
        /// Each CanConfigurePMU flag is read by SelectAll to choose its branch and by SelectModules
        /// to decide whether the matching PMU takes the requested value or is forced off.
        /// </summary>
        public Boolean CanConfigurePMU7 { [MethodImpl(MethodImplOptions.NoInlining)] get => _canConfigurePmu7; [MethodImpl(MethodImplOptions.NoInlining)] internal set => SetPropertyValue(ref _canConfigurePmu7, value); }

        private Boolean _isPmuSelectionExclusive;

        /// <summary>
        /// Read on every PMU setter call, so changing it affects only later PMU writes and leaves
        /// bits already in BitFlags as they are.
        /// </summary>
        public Boolean IsPmuSelectionExclusive { [MethodImpl (MethodImplOptions.NoInlining)] get => _isPmuSelectionExclusive; [MethodImpl (MethodImplOptions.NoInlining)] internal set => SetPropertyValue (ref _isPmuSelectionExclusive, value); }
    }
}
