/*
 * Connects one Thea environment image slot (IBL, background, reflection or refraction) to the
 * plugin by sending MaxScript commands through it. The slot is fixed at construction. ToString and
 * HasValidTextureBound query that slot's th_get…Enable and th_get…Wrap commands. UpdateTexture
 * writes a new file with the matching th_set…File command, but only after HasValidTextureBound
 * accepts the slot. A slot counts as usable only when it is enabled and its mapping type reads 0,
 * which the code treats as spherical.
 */
using System;
using Autodesk.Max;
using Autodesk.Max.Wrappers;

namespace HDRLightStudio5Connection3dsMax
{
  namespace HDRLightStudio5Connection3dsMaxThea
  {
    public class CEnvHookThea : CEnvHookBase
    {
      /* Construction/Destruction
       */
      public CEnvHookThea(EnvmapSlots eType, HDRLightStudioConnection3dsMaxPlugin plugin)
        : base(plugin)
      {
        // Cached from the plugin when the object is constructed.
        m_i3dsInterface = this.Plugin.I3dsMaxInterface;

        m_eTheaSlot = eType;
      }


      /* Class Interface
       */
      public override string ToString()
      {
        // The enum member's name serves as the slot label, for example "Reflection".
        string strSlotType = TheaSlot.ToString ();

        bool bActive = false;
        // Each slot's own enable flag is checked, in the enum's order: IBL, Background, Reflection,
        // Refraction.
        string strEnableCommand = @"th_get" + new string[] { "Ibl", "Back", "Refle", "Refra" }[(int)TheaSlot] + @"Enable()";
        // The enum value indexes the array, so Reflection (2) builds th_getRefleEnable(). If the
        // command fails, this returns the internal error text instead of throwing.
        if (!Plugin.ExecuteBooleanMaxScriptCommand (strEnableCommand, ref bActive))
                return "<*** Internal Error ***>";

        if (!bActive)
          return "<Image Based Environment Not Active>";

        return strSlotType + " Environment";
      }

      public override string UniqueIdentifier()
      {
        // For example, Background gives "TheaBackgroundGlobalEnvTexture", so each slot gets its
        // own identifier.
        return @"Thea" + TheaSlot.ToString () + "GlobalEnvTexture";
      }

      public override string GetGuiDisplayName()
      {
        // For example, IBL gives "Thea IBL Environment Texture".
        return @"Thea " + TheaSlot.ToString () + " Environment Texture";
      }


      /* Class Implementation
       */
      public override bool HasValidTextureBound (ref string strError)
      {
        /* Check both the Thea environment slot has been enabled and that it is using spherical 
         * environment mapping and thus should be supported by this plugin.
         */

        bool bIsActive = false;
        int iMappingType = 0;

        // All four cases run the same three checks with the slot's own commands: the command must
        // succeed, the slot must be enabled, and the wrap query must return 0. The first check
        // that fails sets strError and returns false. A value outside the four members matches no
        // case and falls through to true.
        switch (TheaSlot)
        {
          case EnvmapSlots.IBL:
            if (!Plugin.ExecuteBooleanMaxScriptCommand(@"th_getIblEnable()", ref bIsActive))
            {
              strError = @"Internal error getting active state of IBL image slot.";
              return false;
            }

            if (!bIsActive)
            {
              strError = @"Use of IBL image slot is not enabled in the Thea Environment Settings.";
              return false;
            }

            if (!Plugin.ExecuteIntegerMaxScriptCommand(@"th_getIblWrap()", ref iMappingType))
            {
              strError = @"Internal error getting IBL slot mapping type.";
              return false;
            }

            if (iMappingType != 0) // MAPPING_SPHERICAL = 0.
            {
              strError = @"IBL slot mapping is not set to spherical in the Thea Environment Settings.";
              return false;
            }
            break;
          case EnvmapSlots.Background:
            if (!Plugin.ExecuteBooleanMaxScriptCommand (@"th_getBackEnable()", ref bIsActive))
            {
              strError = @"Internal error getting active state of Background image slot.";
              return false;
            }

            if (!bIsActive)
            {
              strError = @"Use of Background image slot is not enabled in the Thea Environment Settings.";
              return false;
            }

            if (!Plugin.ExecuteIntegerMaxScriptCommand (@"th_getBackWrap()", ref iMappingType))
            {
              strError = @"Internal error getting Background slot mapping type.";
              return false;
            }

            if (iMappingType != 0) // MAPPING_SPHERICAL = 0.
            {
              strError = @"Background slot mapping is not set to spherical in the Thea Environment Settings.";
              return false;
            }

            break;
          case EnvmapSlots.Reflection:
            if (!Plugin.ExecuteBooleanMaxScriptCommand (@"th_getRefleEnable()", ref bIsActive))
            {
              strError = @"Internal error getting active state of Reflection image slot.";
              return false;
            }

            if (!bIsActive)
            {
              strError = @"Use of Reflection image slot is not enabled in the Thea Environment Settings.";
              return false;
            }

            if (!Plugin.ExecuteIntegerMaxScriptCommand (@"th_getRefleWrap()", ref iMappingType))
            {
              strError = @"Internal error getting Reflection slot mapping type.";
              return false;
            }

            if (iMappingType != 0) // MAPPING_SPHERICAL = 0.
            {
              strError = @"Reflection slot mapping is not set to spherical in the Thea Environment Settings.";
              return false;
            }
            break;
          case EnvmapSlots.Refraction:
            if (!Plugin.ExecuteBooleanMaxScriptCommand (@"th_getRefraEnable()", ref bIsActive))
            {
              strError = @"Internal error getting active state of Refraction image slot.";
              return false;
            }

            if (!bIsActive)
            {
              strError = @"Use of Refraction image slot is not enabled in the Thea Environment Settings.";
              return false;
            }

            if (!Plugin.ExecuteIntegerMaxScriptCommand (@"th_getRefraWrap()", ref iMappingType))
            {
              strError = @"Internal error getting Refraction Slot mapping type.";
              return false;
            }

            if (iMappingType != 0) // MAPPING_SPHERICAL = 0.
            {
              strError = @"Refraction Slot mapping is not set to spherical in the Thea Environment Settings.";
              return false;
            }
            break;
        }

        return true;
      }

      public void UpdateTexture(string strFilename)
      {
        string strError = "";
        // The validation message is discarded, so a slot that is disabled or not spherical leaves
        // the Thea setting unchanged.
        if (!HasValidTextureBound (ref strError))
          return;

		// Turns the path into a MaxScript string literal: backslashes become forward slashes,
		// quotes are escaped, and the result is wrapped in quotes. For example, C:\maps\sky.tif
		// becomes "C:/maps/sky.tif".
		strFilename = "\"" + strFilename.Replace ('\\', '/').Replace ("\"", "\\\"") + "\"";

        string strCommand = "";
        switch(TheaSlot)
        {
          case EnvmapSlots.IBL:
            strCommand = (@"th_setIblFile(" + strFilename + @")");
            break;
          case EnvmapSlots.Background:
            strCommand = (@"th_setBackFile(" + strFilename + @")");
            break;
          case EnvmapSlots.Reflection:
            strCommand = (@"th_setRefleFile(" + strFilename + @")");
            break;
          case EnvmapSlots.Refraction:
            strCommand = (@"th_setRefraFile(" + strFilename + @")");
            break;
          // Any other slot value builds no command and returns without sending anything.
          default:
            return;
        }
		
		string strResult = "";
        Plugin.ExecuteStringMaxScriptCommand (strCommand, ref strResult);
      }


      /* Attributes
       */
      private IInterface I3dsInterface
	  {
		get { return m_i3dsInterface; }
	  }

      public EnvmapSlots TheaSlot
      {
        get { return m_eTheaSlot; }
      }


      /* Data Members
       */
	  private IInterface	m_i3dsInterface;

      /// <summary>
      /// The member order must stay in step with the name array in ToString, because each member is
      /// cast to int to index it.
      /// </summary>
      public enum EnvmapSlots
      {
        IBL,
        Background,
        Reflection,
        Refraction
      }
      private EnvmapSlots m_eTheaSlot;
    }
  }
}
