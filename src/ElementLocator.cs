using System;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.MstnPlatformNET;
using System.Windows;

namespace Map.AddIn.WFS
{
    class ElementLocator
    {
        private readonly ElementId id_;
        DisplayableElement el_;
        double UORs_;

        public ElementLocator(ElementId id)
        {
            this.id_ = id;

            DgnModel model = Session.Instance.GetActiveDgnModel();
            // Stores the reciprocal of UORs per master unit, so multiplying a UOR distance by it
            // gives master units; with 10000 UORs per master this is 0.0001.
            UORs_ = 1.0 / model.GetModelInfo().UorPerMaster;

            // The cast throws if the id resolves to an element that is not displayable; a null
            // result is carried and checked in FocusInView.
            el_ = (DisplayableElement)model.FindElementById(this.id_);
        }

        /// <summary>
        /// Scales the element's range about its centre. With scale 4 and a range from (0,0,0) to
        /// (10,10,0), the centre is (5,5,0), the origin is (-15,-15,0) and the delta is (40,40,0).
        /// </summary>
        void GetElementGeometry(out DPoint3d origin, out DPoint3d delta, double scale)
        {
            DRange3d range;
            el_.CalcElementRange(out range);

            DPoint3d center = DPoint3d.Multiply(DPoint3d.Add(range.Low, range.High), 0.5);
            DPoint3d translate = DPoint3d.Multiply(DPoint3d.Subtract(range.Low, center), scale);
            origin = DPoint3d.Add(center, translate);
            delta = DPoint3d.Multiply(DPoint3d.Subtract(range.High, range.Low), scale);
        }

        void GetViewGeometry(ViewGroup viewGroup, int nView, DPoint3d origin, DPoint3d elementDelta, DgnModel model)
        {
            ViewInformation viewInfo = viewGroup.GetViewInformation(nView);
            viewInfo.GetGeometryInformation();

            // The view is reset to the identity rotation, so the zoomed view looks straight down
            // the model axes whatever its earlier rotation.
            DMatrix3d rotation = DMatrix3d.Identity;

            viewInfo.SetGeometry(origin, elementDelta, rotation);
            viewGroup.SetViewInformation(viewInfo, nView);
            UpdateViews(viewGroup, model, viewInfo, nView);
        }

        // The purpose of this function is to create a transient viewgroup to manage our changes.  The 
        // point of doing this is because we can then make it active without affecting any existing 
        // viewgroups.
        void UpdateViews(ViewGroup source, DgnModel model, ViewInformation viewInfo, int nView)
        {
            // here, we create a new viewgroup as a copy of our current, active viewgroup.  
            ViewGroup userViewGroup = new ViewGroup(model, true, "Transient View Group", false);
            ViewGroupCopyOptions options = new ViewGroupCopyOptions();
            options.NewName = "Transient View Group";
            userViewGroup.From(source, options);

            // Set identical view information for our new viewgroup
            userViewGroup.SetViewInformation(viewInfo, nView);

            // make it active without any confirmation, just like that
            model.GetDgnFile().GetViewGroups().MakeActive(userViewGroup, false);
        }

        /// <summary>
        /// Does nothing unless the element was found and is graphical, and unless the active view
        /// group has an open view; only the first open view is refitted.
        /// </summary>
        public void FocusInView(int nView)
        {
            DgnModel activeModel = Session.Instance.GetActiveDgnModel();
            if (null != el_ && el_.IsGraphics)
            {
                ViewGroup viewGroup = Session.Instance.GetActiveDgnFile().GetViewGroups().GetActive();

                Int32 nOpenView = -1;
                if (viewGroup.FindFirstOpenView(out nOpenView) == ViewGroupStatus.Success && -1 != nOpenView)
                {
                    DPoint3d origin, delta;
                    // A factor of 4 leaves margin around the element, so the view shows four times
                    // the element's extent on each axis.
                    GetElementGeometry(out origin, out delta, 4);

                    GetViewGeometry(viewGroup, nOpenView, origin, delta, activeModel);
                }
            }
        }
    }
}
