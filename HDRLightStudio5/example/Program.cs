/*
 * Runs one session against the editor library from start to exit and prints each step's
 * eDllReturn. Each handler is attached to the connection's static events before the message or
 * notification that raises it, because the tests show these events fire during the call itself.
 * The light notification is made by calling the editor library's HDRLSE_Notify directly. It then
 * comes back through the connection's registered callback and reaches the handler attached above
 * it.
 */
using System;
using System.Runtime.InteropServices;
using HDRLightStudio5;

namespace HDRLightStudio5.Example
{
    /// <summary>
    /// Drives the lighting editor (here its stand-in) through HDRLightStudio5Connection the way the
    /// 3ds Max plug-in does, and prints each answer.
    /// </summary>
    static class Program
    {
        // The editor's user: makes the stand-in send a notification, as moving a light would.
        [DllImport("libHDRLightStudio5Editor.so", EntryPoint = "HDRLSE_Notify", CallingConvention = CallingConvention.Cdecl)]
        static extern eDllReturn EditorUserNotify(eDllMsg eNotif, ref CHDRLSLightTransformed lightTransformed);

        /// <summary>
        /// Pads the step name to 22 characters, left-aligned, so the return values line up in one
        /// column; "show" is followed by 18 spaces of padding before the separating space.
        /// </summary>
        static void Print(string strStep, eDllReturn eReturn)
        {
            Console.WriteLine("{0,-22} {1}", strStep, eReturn);
        }

        static void Main()
        {
            // Must come first: the tests show that SHOW, LOAD_PROJECT and SAVE_PROJECT answer
            // HDRLS_NOT_INTIALISED until the editor is started.
            Print("start", HDRLightStudio5Connection.MessageINIT_EX((int)eHdrlsVersions.HDRLS_LIVE_V5_4, "3dsMax2017", "2016.1208"));
            Print("show", HDRLightStudio5Connection.MessageSHOW());
            Print("settings", HDRLightStudio5Connection.MessageSET_SETTINGS(
                "<?xml version=\"1.0\"?><HDRLSSettings><HDRLSSetting>supports_arealights,true</HDRLSSetting></HDRLSSettings>"));
            Print("host renderer", HDRLightStudio5Connection.MessageSET_HOSTRENDERER("3dsmax", "vray"));

            HDRLightStudio5Connection.NotifFunc_LoadComplete += () => { Console.WriteLine("  event: load complete"); return eDllReturn.HDRLS_OK; };
            Print("load project", HDRLightStudio5Connection.MessageLOAD_PROJECT("<HDRLSProject><Light name=\"Key\"/></HDRLSProject>"));
            string strProject;
            // strProject is assigned even when saving fails; it is null when the editor hands back
            // no text.
            Print("save project", HDRLightStudio5Connection.MessageSAVE_PROJECT(out strProject));
            Console.WriteLine("  project: " + strProject);

            // Fields left unset stay zero, so this sends UV 0.25,0.5, world position 0,0,1 and
            // camera position 0,0,10.
            CHDRLSLightPaint lightPaint = new CHDRLSLightPaint();
            lightPaint.eLPOperation = eHDRLSLightPaintOperation.HDRLS_LPO_ILLUMINATION;
            lightPaint.UVPos.X = 0.25f;
            lightPaint.UVPos.Y = 0.5f;
            lightPaint.WorldPos.Z = 1.0f;
            lightPaint.CameraPos.Z = 10.0f;
            Print("light paint", HDRLightStudio5Connection.MessageLIGHTPAINT(lightPaint));

            HDRLightStudio5Connection.NotifFunc_Light_Transformed += light =>
            {
                Console.WriteLine("  event: light {0} moved to {1},{2},{3}", light.ID,
                    light.Transform.WorldPos.X, light.Transform.WorldPos.Y, light.Transform.WorldPos.Z);
                return eDllReturn.HDRLS_OK;
            };
            CHDRLSLightTransformed transformed = new CHDRLSLightTransformed();
            transformed.ID = 1;
            transformed.Transform.WorldPos.X = 2.0f;
            transformed.Transform.WorldPos.Y = 3.0f;
            transformed.Transform.WorldPos.Z = 4.0f;
            // The struct goes by reference straight to the editor library; the tests show it comes
            // back through NotifFunc_Light_Transformed, and the handler's HDRLS_OK is what this
            // call returns.
            Print("light notification", EditorUserNotify(eDllMsg.HDRLS_NOTIF_LIGHT_TRANSFORMED, ref transformed));

            HDRLightStudio5Connection.NotifFunc_HideClose += () => { Console.WriteLine("  event: hide/close"); return eDllReturn.HDRLS_OK; };
            // Attached just above because, per the tests, hiding raises hide/close during this
            // call.
            Print("hide", HDRLightStudio5Connection.MessageHIDE());
            Print("exit", HDRLightStudio5Connection.MessageEXIT());
        }
    }
}
