/*
 * Holds a fetched Userinfo object together with an Exception, so one value can carry both.
 */
using System;
using Google.Apis.Oauth2.v2.Data;

namespace Com.Tortevik.Destination.GoogleDrive
{
    internal class UserinfoData
    {
        internal Userinfo Userinfo { get; set; }

        internal Exception Error { get; set; }
    }
}
