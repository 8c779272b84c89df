namespace VelteVik
{
    // The other half of VarFiller: the types of the ids the configurator itself reads or writes with the typed
    // getters. Where such an id takes a key of the table (14-16, 18, 24-26, 28) the configurator's use decides.
    public static partial class VarFiller
    {
        static VarFiller()
        {
            foreach (VarId id in new[] { VarId.GSM_HOME_UPDATE_PERIOD, VarId.GSM_HOME_REREG_PERIOD, VarId.NT_MAIN_TIMEOUT,
                VarId.SPEED_MAX_SAMPLING, VarId.GSM_ROAM_UPDATE_PERIOD, VarId.GSM_ROAM_REREG_PERIOD, VarId.ACCEL_SAMPLING,
                VarId.ACCEL_TRANSMIT, VarId.NT_MAIN_TIMEOUT_SEC, VarId.SPEED_MAX_SAMPLING_SEC, VarId.ACCEL_SAMPLING_SEC,
                VarId.ACCEL_TRANSMIT_SEC, VarId.GSM_ALT_UPDATE_PERIOD, VarId.GSM_ALT_REREG_PERIOD, VarId.PASS_AUTH,
                VarId.PASS_AUTH0, VarId.PASS_AUTH1, VarId.KEY_AUTH_READ, VarId.VAR_AUTH_ON, VarId.VAR_FIRMWARE_TYPE,
                VarId.VAR_GNSS_MODULE_TYPE, VarId.VAR_ECALL_STATE, VarId.VAR_VER_TABLE_MAIN_1, VarId.VAR_VER_TABLE_MAIN_2,
                VarId.VAR_VER_TABLE_MAIN_3, VarId.VAR_VER_TABLE_MAIN_4, VarId.RdCalibrFlag, VarId.CalibratedRollAngle,
                VarId.CalibratedPitchAngle, VarId.YawCalibratedValue, VarId.GSM_HOME_IP2, VarId.GSM_ROAM_IP2, VarId.TRANSPORT_PROTOCOL, VarId.SwitchImage })
                possibleParameters[(int)id] = new VarIdClass(id, VarIdType.WORD, 0, 0, "last");
            foreach (VarId id in new[] { VarId.GSM_HOME_IP1, VarId.GSM_ROAM_IP1, VarId.GPRS_APN_LOGIN, VarId.GRPS_APN_PASSW,
                VarId.GRPS_APN_2_2, VarId.GPRS_APN_LOGIN2, VarId.GRPS_APN_PASSW2, VarId.GRPS_APN_3_2, VarId.GPRS_APN_LOGIN3,
                VarId.GRPS_APN_PASSW3, VarId.GRPS_APN_4_2, VarId.GPRS_APN_LOGIN4, VarId.GRPS_APN_PASSW4 })
                possibleParameters[(int)id] = new VarIdClass(id, VarIdType.STRING, 0, 0, "last");
            // geofence 36's LAT and LON (GeofenceHelper's table, floats in the interface) take keys of the table (AVG_CURRENT, GET_CSQ), which AddType keeps
            foreach (int id in new[] { 1002, 1003 })
                possibleParameters[id] = new VarIdClass((VarId)id, VarIdType.FLOAT, 0, 0, "last");
        }

        // The type the interface XML gives an id (tvar_type: string, word, long, float, byte_array) where the table has none,
        // so that its value has a text form (GetTextViewOfData) in a configuration file
        public static void AddType(string id, string tvarType)
        {
            if (int.TryParse(id, out int num) && GetVarId(num) == null && System.Enum.TryParse(tvarType, true, out VarIdType type))
                possibleParameters[num] = new VarIdClass((VarId)num, type, 0, 0, "last");
        }
    }
}
