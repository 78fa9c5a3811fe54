/*
 * Registers a window controller under its class name and loads it from the window layout named
 * virtualkeyboard.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("virtualkeyboardController")]
    public class virtualkeyboardController : NSWindowController
    {

        public virtualkeyboardController() : base("virtualkeyboard")
        {
        }
    }
}
