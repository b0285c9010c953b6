/*
 * Builds the main-screen menu tree once, in the constructor, from the unit configuration and, for
 * some unit types, from the measurement modes the loaded instructions offer. The root holds its
 * entries in a fixed order (Test, TDR, Prelocation, Pinpointing, Burning), each added only when at
 * least one measurement was enabled for it. getNavigation then turns one group's children into the
 * list to show: it collapses single-entry groups, and it flattens groups when the result fits in
 * five entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using etray_core;

namespace etray_core
{
    public class MainNavigation
    {

        /// <summary>
        /// Group marked Group.Root with no Parent; its children are the top-level menu entries.
        /// </summary>
        private GroupPoint root;
        
        public MainNavigation()
        {
            // Settings are read once here, so later changes to UnitSettings are not reflected in
            // this instance.
            Settings.UnitConfig unitConfig = SettingsSingleton.getInstance().UnitSettings;
            
            root = new GroupPoint { Group = MainNavigation.Group.Root };
            GroupPoint gp = null;

            // These unit types require both a configuration flag and a matching instruction mode
            // for Burning, ICE, TDR and Sectionalizing; Hipot, Locate and Thumping depend on the
            // mode alone.
            if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060())
            {
                Hipot = Instructions.getInstance().Instruction.getModeByKey("hipot") != null;
                Burning = (unitConfig.Burning && Instructions.getInstance().Instruction.getModeByKey("burning") != null);
                ICE = (unitConfig.ICE && Instructions.getInstance().Instruction.getModeByKey("ice") != null);

                Sectionalizing = false;
                if (unitConfig.Sectionalizing > 0)
                {   
                    Sectionalizing = Instructions.getInstance().Instruction.getModeByKey("sectionalizing") != null;
                    // Falls back to the locate mode. With sectionalizing configured and only a
                    // locate mode present, both Sectionalizing and Locate are shown.
                    if (!Sectionalizing)
                    {
                        Sectionalizing = Instructions.getInstance().Instruction.getModeByKey("locate") != null;
                    }
                }
                
                Locate = Instructions.getInstance().Instruction.getModeByKey("locate") != null;
                Thumping = Instructions.getInstance().Instruction.getModeByKey("thumping") != null;
                // This branch never offers the sheath measurements or Decay, and BurnARM keeps its
                // default false.
                Sheathfault = false;
                Sheathtest = false;
                TDR = (unitConfig.TDR && Instructions.getInstance().Instruction.getModeByKey("tdr") != null);
                Decay = false;

                GroupPoint GpHipot = new GroupPoint { Group = MainNavigation.Group.Test, Parent = root  };
                if (Hipot) GpHipot.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Hipot });
                // A group reaches the root only if something was added to it, so an empty group
                // never appears as a menu entry.
                if (GpHipot.Childs != null && GpHipot.Childs.Count > 0)
                {
                    root.Childs.Add(GpHipot);
                }
                // Here TDR goes on the root as a single entry rather than inside a TDR group.
                if (TDR)
                    root.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.TDR });

                GroupPoint gpPre = new GroupPoint { Group = MainNavigation.Group.Prelocation, Parent = root };
                if (Sectionalizing) gpPre.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Sectionalizing });
                if (Locate) gpPre.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Locate });
                if (ICE) gpPre.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.ICE });
                if (Decay) gpPre.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Decay });
                if (gpPre.Childs != null && gpPre.Childs.Count > 0)
                {
                    root.Childs.Add(gpPre); 
                }
                
                GroupPoint gpPin = new GroupPoint { Group = MainNavigation.Group.Pinpointing, Parent = root };
                if (Thumping) gpPin.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Thumping });
                if (gpPin.Childs != null && gpPin.Childs.Count > 0)
                { 
                    root.Childs.Add(gpPin); 
                }

                // Every GroupPoint starts with PossibleToOptimize true, so getNavigation may
                // collapse or flatten each group built here.
                gp = new GroupPoint { Group = MainNavigation.Group.Burning, Parent = root, PossibleToOptimize = true };
                if (Burning) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Burning });
                if (gp.Childs != null && gp.Childs.Count > 0)
                { 
                    root.Childs.Add(gp); 
                }
            }
            else
            {
                // Other units take every flag straight from the configuration; Sectionalizing is
                // on for any value above zero.
                Burning = unitConfig.Burning;
                Hipot = unitConfig.Hipot;
                ICE = unitConfig.ICE;
                Decay = false;
                Sectionalizing = unitConfig.Sectionalizing > 0;
                Locate = unitConfig.Locate;
                BurnARM = unitConfig.BurnARM;
                Thumping = unitConfig.Thumping;
                Sheathfault = unitConfig.Sheathfault;
                Sheathtest = unitConfig.Sheathtest;
                TDR = unitConfig.TDR;

                //Hipot Test Sheathtest
                gp = new GroupPoint { Group = MainNavigation.Group.Test, Parent = root  };
                if (Hipot) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Hipot });
                if (Sheathtest) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Sheathtest });
  
                if (gp.Childs != null && gp.Childs.Count > 0)
                {
                    root.Childs.Add(gp);
                }

                // Unlike the branch above, TDR sits in its own group, which getNavigation
                // collapses to the TDR entry because it is the only child.
                gp = new GroupPoint { Group = MainNavigation.Group.TDR, Parent = root };
                if (TDR) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.TDR });
                if (gp.Childs != null && gp.Childs.Count > 0)
                {
                    root.Childs.Add(gp);
                }

                //Sectionalize Locate BurnArm ICE Decay
                gp = new GroupPoint { Group = MainNavigation.Group.Prelocation, Parent = root };
                if (Sectionalizing) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Sectionalizing });
                if (Locate) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Locate });
                if (BurnARM) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.BurnARM });
                if (ICE) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.ICE });
                if (Decay) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Decay });
                if (gp.Childs != null && gp.Childs.Count > 0)
                {
                    root.Childs.Add(gp); 
                }

                gp = new GroupPoint { Group = MainNavigation.Group.Pinpointing, Parent = root };
                if (Thumping) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Thumping });
                if (Sheathfault) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Sheathfault });
                if (gp.Childs != null && gp.Childs.Count > 0)
                { 
                    root.Childs.Add(gp); 
                }

                gp = new GroupPoint { Group = MainNavigation.Group.Burning, Parent = root, PossibleToOptimize = true };
                if (Burning) gp.Childs.Add(new SinglePoint { Measurement = MainNavigation.Measurement.Burning });
                if (gp.Childs != null && gp.Childs.Count > 0)
                { 
                    root.Childs.Add(gp); 
                }
            }

            
        }

        /// <summary>
        /// Returns the root itself, so changes made to its children alter what later getNavigation
        /// calls produce.
        /// </summary>
        public GroupPoint getRoot()
        {
            return this.root;
        }

        /// <summary>
        /// Builds the entries to show for a group in two passes. The first pass keeps single points
        /// and groups as they are, except that an optimizable group with exactly one single point
        /// is replaced by that point. The second pass flattens every remaining optimizable group
        /// one level into its children. That flattened list is returned if it has at most five
        /// entries; otherwise the first-pass list is returned.
        /// </summary>
        public List<MenuPoint> getNavigation(GroupPoint gp)
        {
            List<MenuPoint> resultNavigation = new List<MenuPoint>();

            // Returns null, not an empty list, for a null group.
            if (gp == null) return null;

            foreach (MenuPoint p in gp.Childs)
            {
                if (p is SinglePoint)
                {
                    resultNavigation.Add(p);
                }
                else if (p is GroupPoint)
                {
                    GroupPoint g = (GroupPoint)p;

                    if (g.ContainsOnlyOneSinglePoint && g.PossibleToOptimize)
                    {
                        resultNavigation.Add(g.Childs[0]);
                    }
                    else
                    {
                        resultNavigation.Add(g);
                    }
                }
            }

            // Suppose the root holds Test(Hipot, Sheathtest), TDR(TDR),
            // Prelocation(Sectionalizing, Locate, ICE), Pinpointing(Thumping) and
            // Burning(Burning). The first pass gives Test, TDR, Prelocation, Thumping, Burning.
            // Flattening gives 2+1+3+1+1 = 8 entries, more than five, so the five-entry first list
            // is returned. With Test(Hipot), Prelocation(Locate, ICE) and Burning(Burning),
            // flattening gives Hipot, Locate, ICE, Burning, which is four entries, so that list is
            // returned.
            try
            {
                List<MenuPoint> tmpList = new List<MenuPoint>();
                
                foreach (MenuPoint p in resultNavigation)
                {
                    if (p is SinglePoint)
                    {
                        tmpList.Add(p);
                    }
                    else if (p is GroupPoint)
                    {
                        if (((GroupPoint)p).PossibleToOptimize == false)
                        {
                            tmpList.Add(p);
                        }
                        else
                        {
                            // Only one level is flattened; a child that is itself a group is added
                            // as a group.
                            tmpList.AddRange(((GroupPoint)p).Childs);
                        }
                    }
                }

                if (tmpList.Count <= 5)
                {
                    return tmpList;
                }
                else
                {
                    // Any exception raised while flattening, including this one for too many
                    // entries, falls back to the first-pass list.
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                return resultNavigation;
            }
           
                
            
        }

        public enum Group
        {
            Root,
            Test,
            TDR,
            Prelocation,
            Pinpointing,
            Burning,
            StepByStep,
            EasyGo,
            Expert

        }

        public enum Measurement
        {
            Hipot,
            Sheathtest,
            Sectionalizing,
            Locate,
            ICE,
            Decay,
            Thumping,
            Sheathfault,
            Burning,
            TDR,
            Automatic,
            BurnARM
            
        }

        /// <summary>
        /// Enabled measurements as decided in the constructor. The tree is built from them there,
        /// so changing one afterwards has no effect on the menu.
        /// </summary>
        public bool Hipot { set; get; }
        public bool Sheathtest { set; get; }
        public bool Sectionalizing { set; get; }
        public bool Locate { set; get; }
        public bool BurnARM { set; get; }
        public bool ICE { set; get; }
        public bool Decay { set; get; }
        public bool Thumping { set; get; }
        public bool Sheathfault { set; get; }
        public bool Burning { set; get; }
        public bool TDR { set; get; }

        /// <summary>
        /// Common base for tree entries; each kind supplies the key used to look up its translated
        /// label.
        /// </summary>
        public abstract class MenuPoint
        {
            public abstract string getTranslationKey();  
        }

        public class GroupPoint : MenuPoint
        {
            /// <summary>
            /// Created with the point and never replaced, so Childs is never null.
            /// </summary>
            private List<MenuPoint> childs = new List<MenuPoint>();

            public List<MenuPoint> Childs
            {
                get { return childs; }
            }

            /// <summary>
            /// The constructor sets it for every group it adds to the root; the root's own Parent
            /// stays null.
            /// </summary>
            public GroupPoint Parent { set; get; }

            /// <summary>
            /// Counts single points at any depth by recursing into child groups; the nested groups
            /// themselves are not counted.
            /// </summary>
            public int countChildSinglePoints()
            {
                int counter = 0;
                foreach (MenuPoint p in childs)
                {
                    if (p is SinglePoint)
                    {
                        counter++;
                    }
                    else if (p is GroupPoint)
                    {
                        counter = counter + ((GroupPoint)p).countChildSinglePoints();
                    }
                }

                return counter;
            }

            /// <summary>
            /// True only when there is exactly one child and it is a single point; a group whose
            /// only child is a group gives false.
            /// </summary>
            public bool ContainsOnlyOneSinglePoint
            {
                get
                {
                    if (childs.Count != 1)
                    {
                        return false;
                    }

                    if (childs[0] is SinglePoint) { return true; }
                    
                    return false;
                }
            }
            
            public MainNavigation.Group Group { set; get; }

            /// <summary>
            /// Defaults to true; when false, getNavigation never collapses or flattens the group.
            /// </summary>
            private bool possibleToOptimize = true;
            public bool PossibleToOptimize { get { return possibleToOptimize; } set { possibleToOptimize = value; } }

            public override string getTranslationKey()
            {
                // For example, Group.Prelocation gives MainScreen.Navigation.Group.Prelocation.
                return string.Format("MainScreen.Navigation.Group.{0}",Group.ToString());
            }
        }

        public class SinglePoint : MenuPoint
        {
            public MainNavigation.Measurement Measurement { set; get; }

            public override string getTranslationKey()
            {
                // For example, Measurement.ICE gives MainScreen.Navigation.Measurement.ICE.
                return string.Format("MainScreen.Navigation.Measurement.{0}", Measurement.ToString());
            }
        }

    }
}
