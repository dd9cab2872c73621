/*
 * Holds saved key bindings as nested string maps, each inner map having the function-name to
 * key-name shape that GetStringMapper produces and LoadFromStringMapper takes.
 */
using System;
using System.Collections.Generic;

namespace Talmero.Core
{
    [Serializable]
    public class InputKeySetting : TalmeroSerializer
    {
        [TalmeroIgnore]
        public string directoryPath = "";

        public override string FileName => "InputKeySetting";
        public override int Version => 0;
        public Dictionary<string, Dictionary<string, string>> keyData;

        protected override void Migration(int prevVersion, string json)
        {
        }

        protected override string GetDirectoryPath()
        {
            return directoryPath;
        }
    }
}
