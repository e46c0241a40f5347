/*
 * Base for shop menu panels: a Transformation that adds a focus flag, set through the overridable
 * SetFocus, and an overridable cursor-reset hook.
 */
using System;
using System.IO.Compression;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel;
using SyreVel.JnG;
using Steamworks;
using IndexSet = System.UInt64;

namespace SyreVel.Menu
{
    public abstract class ShopMenuSection : Transformation
    {
        public bool HasFocus;

        public virtual void SetFocus(bool focus)
        {
            HasFocus = focus;
        }

        /// <summary>
        /// Does nothing here; PanelCargo's override calls it, then sets its cursor index to -1.
        /// </summary>
        public virtual void CancelCursorSelection()
        {
        }
    }
}
