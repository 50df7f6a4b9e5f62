/*
 * Carries the name and email of an added user to event handlers.
 */
using System;

namespace Main
{
    public class UserAddedEventArgs : EventArgs
    {
        public string UserName { get; set; }
        public string Email { get; set; }
    }
}
