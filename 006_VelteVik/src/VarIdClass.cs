/*
 * Maps numeric device parameter ids to VarIdClass templates carrying a VarId and a value type, and
 * stores and converts one parameter's raw value bytes. VarFiller keeps two tables. GetVarId
 * searches the main table first, then the conflict table, and hands out clones.
 * GetpossibleParametersList merges both tables and drops conflict keys that the main table already
 * has. A VarIdClass gets its bytes from FillData or a Set method. Its typed getters and setters
 * reload the type through VarFiller.GetVarId, using the numeric value of the instance's VarId, so
 * they only work for ids present in the tables.
 */
using FM.Digy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelteVik
{
    public static partial class VarFiller
    {
        /// <summary>
        /// Main table from key to template; each template starts with length and address 0 and
        /// version "last". VarIdClass's typed accessors look entries up by (int)Id, so an entry
        /// whose key differs from its VarId's numeric value is reached only by callers that pass
        /// that key to GetVarId themselves.
        /// </summary>
        static readonly Dictionary<int, VarIdClass> possibleParameters = new Dictionary<int, VarIdClass>()
        {
            { 1, new VarIdClass(VarId.DEVICE_ID, VarIdType.STRING, 0, 0,"last")},
            { 2, new VarIdClass(VarId.VER, VarIdType.STRING, 0, 0,"last")},
            { 3, new VarIdClass(VarId.FLASHBUILD, VarIdType.STRING, 0, 0,"last")},
            { 4, new VarIdClass(VarId.IMEI, VarIdType.STRING, 0, 0,"last")},
            { 5, new VarIdClass(VarId.SN, VarIdType.STRING, 0, 0,"last")},
            { 6, new VarIdClass(VarId.GPRS_APN, VarIdType.STRING, 0, 0,"last")},
            { 7, new VarIdClass(VarId.GPRS_LOGIN, VarIdType.STRING, 0, 0,"last")},
            { 8, new VarIdClass(VarId.GPRS_PASSWD, VarIdType.STRING, 0, 0,"last")},
            { 11, new VarIdClass(VarId.GET_TIME, VarIdType.LONG, 0, 0,"last")},
            { 12, new VarIdClass(VarId.CMD_GPS_ON, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 13, new VarIdClass(VarId.CMD_IO_PORT_STATUS, VarIdType.STRING, 0, 0,"last")},
            { 14, new VarIdClass(VarId.CMD_TEST_FLASH_MEM, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 15, new VarIdClass(VarId.CMD_EXT_GSMIND, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 16, new VarIdClass(VarId.CMD_LED, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 17, new VarIdClass(VarId.CMD_RESTART, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 18, new VarIdClass(VarId.GET_MCC, VarIdType.STRING, 0, 0,"last")},
            { 19, new VarIdClass(VarId.GET_COPS, VarIdType.STRING, 0, 0,"last")},
            { 20, new VarIdClass(VarId.GSM_CSQ, VarIdType.STRING, 0, 0,"last")},
            { 21, new VarIdClass(VarId.KLAXON_DELAY, VarIdType.WORD, 0, 0,"last")},
            { 23, new VarIdClass(VarId.TEST_PARAM_LIST, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 29, new VarIdClass(VarId.CMD_TEST_FLASH_PAGE_INFO, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 31, new VarIdClass(VarId.PARAM_ACCESS_CODE, VarIdType.STRING, 0, 0,"last")},
            { 32, new VarIdClass(VarId.PHONE_ACCESS_CODES, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 35, new VarIdClass(VarId.SEND_NEW_VERSION_FIRMWARE_TO_MAIN_CONTROLLER, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 42, new VarIdClass(VarId.GET_CUST_VERS_ID, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 167, new VarIdClass(VarId.PARAM_VOLUME, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 168, new VarIdClass(VarId.PARAM_DELTA_TIME, VarIdType.DOUBLE, 0, 0,"last")},
            { 169, new VarIdClass(VarId.PARAM_SIGNAL_LOST, VarIdType.DOUBLE, 0, 0,"last")},
            { 171, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_MES, VarIdType.DOUBLE, 0, 0,"last")},
            { 172, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_MES, VarIdType.DOUBLE, 0, 0,"last")},
            { 175, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_ECALL, VarIdType.DOUBLE, 0, 0,"last")},
            { 176, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_ECALL, VarIdType.DOUBLE, 0, 0,"last")},
            { 177, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_AC_SIGNIN, VarIdType.DOUBLE, 0, 0,"last")},
            { 178, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_AC_SIGNIN, VarIdType.DOUBLE, 0, 0,"last")},
            { 179, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_CRASH, VarIdType.DOUBLE, 0, 0,"last")},
            { 180, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_CRASH, VarIdType.DOUBLE, 0, 0,"last")},
            { 181, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_TEST, VarIdType.DOUBLE, 0, 0,"last")},
            { 182, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_TEST, VarIdType.DOUBLE, 0, 0,"last")},
            { 183, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_REG, VarIdType.DOUBLE, 0, 0,"last")},
            { 184, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_REG, VarIdType.DOUBLE, 0, 0,"last")},
            { 185, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_REGNOGPS, VarIdType.DOUBLE, 0, 0,"last")},
            { 186, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_REGNOGPS, VarIdType.DOUBLE, 0, 0,"last")},
            { 187, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_AC_SIGNOUT, VarIdType.DOUBLE, 0, 0,"last")},
            { 188, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_AC_SIGNOUT, VarIdType.DOUBLE, 0, 0,"last")},
            { 189, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_REG_NOGPS, VarIdType.DOUBLE, 0, 0,"last")},
            { 190, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_REG_NOGPS, VarIdType.DOUBLE, 0, 0,"last")},
            { 191, new VarIdClass(VarId.PARAM_IP, VarIdType.STRING, 0, 0,"last")},
            { 192, new VarIdClass(VarId.PARAM_PORT, VarIdType.WORD, 0, 0,"last")},
            { 193, new VarIdClass(VarId.PARAM_IP_BACKUP, VarIdType.STRING, 0, 0,"last")},
            { 194, new VarIdClass(VarId.PARAM_PORT_BACKUP, VarIdType.WORD, 0, 0,"last")},
            { 196, new VarIdClass(VarId.PARAM_CONFIGURE_TIME_TAKE_NO_GPS, VarIdType.DOUBLE, 0, 0,"last")},
            { 198, new VarIdClass(VarId.PARAM_SMS_INTERVAL, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 201, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_DISTANCE_MES, VarIdType.DOUBLE, 0, 0,"last")},
            { 202, new VarIdClass(VarId.PARAM_CONFIGURE_BEAT_TIME, VarIdType.STRING, 0, 0,"last")},
            { 213, new VarIdClass(VarId.PARAM_WORK_MODE, VarIdType.WORD, 0, 0,"last")},
            { 230, new VarIdClass(VarId.PARAM_MODEMS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 235, new VarIdClass(VarId.PARAM_ENGINE_BLOCK_DURATION, VarIdType.WORD, 0, 0,"last")},
            { 236, new VarIdClass(VarId.PARAM_GET_FIRMWARE_TYPE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 301, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_IN0, VarIdType.DOUBLE, 0, 0,"last")},
            { 302, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_IN1, VarIdType.DOUBLE, 0, 0,"last")},
            { 303, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_IN2, VarIdType.DOUBLE, 0, 0,"last")},
            { 304, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_IN3, VarIdType.DOUBLE, 0, 0,"last")},
            { 305, new VarIdClass(VarId.PARAM_INPUT_0_SOURCE_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 306, new VarIdClass(VarId.PARAM_IGNITION_TURNING_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 309, new VarIdClass(VarId.PARAM_IGN_ON_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 310, new VarIdClass(VarId.PARAM_IGN_OFF_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 311, new VarIdClass(VarId.PARAM_ERA_POLIE_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 312, new VarIdClass(VarId.PARAM_ERA_NOPOLIE_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 313, new VarIdClass(VarId.PARAM_MOVE_START_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 314, new VarIdClass(VarId.PARAM_MOVE_END_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 315, new VarIdClass(VarId.PARAM_OUTPUT_0_SOURCE_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 316, new VarIdClass(VarId.PARAM_OUTPUT_0_TURNING_EVENT, VarIdType.WORD, 0, 0,"last")},
            { 325, new VarIdClass(VarId.PARAM_CONFIGURE_COMMANDS_IN_SMS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 326, new VarIdClass(VarId.PARAM_PIN0_LIMIT, VarIdType.DOUBLE, 0, 0,"last")},
            { 327, new VarIdClass(VarId.PARAM_PIN1_LIMIT, VarIdType.DOUBLE, 0, 0,"last")},
            { 328, new VarIdClass(VarId.PARAM_PIN2_LIMIT, VarIdType.DOUBLE, 0, 0,"last")},
            { 329, new VarIdClass(VarId.PARAM_PIN3_LIMIT, VarIdType.DOUBLE, 0, 0,"last")},
            { 331, new VarIdClass(VarId.PARAM_WARNING_INPUTS, VarIdType.WORD, 0, 0,"last")},
            { 332, new VarIdClass(VarId.PARAM_WARNING_OUTPUTS, VarIdType.WORD, 0, 0,"last")},
            { 336, new VarIdClass(VarId.PARAM_MOVEMENT_LIMIT, VarIdType.WORD, 0, 0,"last")},
            { 341, new VarIdClass(VarId.PARAM_CONTROLS_LIST, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 342, new VarIdClass(VarId.PARAM_DIALER_NUMBER, VarIdType.STRING, 0, 0,"last")},
            { 343, new VarIdClass(VarId.PARAM_DIALER_TIMEOUTS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 344, new VarIdClass(VarId.PARAM_DIALER_SETTINGS, VarIdType.WORD, 0, 0,"last")},
            { 345, new VarIdClass(VarId.PARAM_CONFIGURE_MAX_INTERVAL_SPEED_EXCEED, VarIdType.DOUBLE, 0, 0,"last")},
            { 346, new VarIdClass(VarId.PARAM_CONFIGURE_MIN_INTERVAL_SPEED_EXCEED, VarIdType.DOUBLE, 0, 0,"last")},
            { 347, new VarIdClass(VarId.PARAM_SPEED_LIMIT, VarIdType.WORD, 0, 0,"last")},
            { 351, new VarIdClass(VarId.PARAM_OUTPUT_0_TURNING_DURATION, VarIdType.WORD, 0, 0,"last")},
            { 355, new VarIdClass(VarId.PARAM_ICING_LIMIT, VarIdType.WORD, 0, 0,"last")},
            { 473, new VarIdClass(VarId.PARAM_CONFIGURE_WORK_MODE, VarIdType.WORD, 0, 0,"last")},
            { 503, new VarIdClass(VarId.PARAM_ZONE_ERA_NAME, VarIdType.STRING, 0, 0,"last")},
            { 504, new VarIdClass(VarId.PARAM_ZONE_ERA_ENABLED, VarIdType.WORD, 0, 0,"last")},
            { 505, new VarIdClass(VarId.PARAM_ZONE_ERA_RADIUS, VarIdType.DOUBLE, 0, 0,"last")},
            { 506, new VarIdClass(VarId.PARAM_ZONE_ERA_LON, VarIdType.DOUBLE, 0, 0,"last")},
            { 507, new VarIdClass(VarId.PARAM_ZONE_ERA_LAT, VarIdType.DOUBLE, 0, 0,"last")},
            { 575, new VarIdClass(VarId.PARAM_SETZONE_COMMAND_ID, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 612, new VarIdClass(VarId.PARAM_SERVER_RESPONSE_TIMEOUT, VarIdType.WORD, 0, 0,"last")},
            { 616, new VarIdClass(VarId.PARAM_FUEL_SAVE_TIMEOUT, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 617, new VarIdClass(VarId.PARAM_FUEL_SETTINGS, VarIdType.WORD, 0, 0,"last")},
            { 634, new VarIdClass(VarId.PARAM_ADDITIONAL_INTERVALS_MODE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 639, new VarIdClass(VarId.PARAM_STATE_TOW, VarIdType.WORD, 0, 0,"last")},
            { 657, new VarIdClass(VarId.PARAM_PIN_20_ALARM_RESTORE_LIMIT, VarIdType.DOUBLE, 0, 0,"last")},
            { 658, new VarIdClass(VarId.PARAM_PIN_20_ALARM_ACTIVATE_LIMIT, VarIdType.DOUBLE, 0, 0,"last")},
            { 666, new VarIdClass(VarId.PARAM_FEATURES, VarIdType.WORD, 0, 0,"last")},
            { 668, new VarIdClass(VarId.PARAM_VOICE_SETTINGS, VarIdType.WORD, 0, 0,"last")},
            { 1001, new VarIdClass(VarId.AVG_VOLTAGE, VarIdType.WORD, 0, 0,"last")},
            { 1002, new VarIdClass(VarId.AVG_CURRENT, VarIdType.WORD, 0, 0,"last")},
            { 1003, new VarIdClass(VarId.GET_CSQ, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10009, new VarIdClass(VarId.GET_PROFILE_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10010, new VarIdClass(VarId.GET_ACCUM, VarIdType.STRING, 0, 0,"last")},
            { 10020, new VarIdClass(VarId.GET_IMEI, VarIdType.STRING, 0, 0,"last")},
            { 10021, new VarIdClass(VarId.GET_IMSI, VarIdType.STRING, 0, 0,"last")},
            { 10022, new VarIdClass(VarId.GET_SMS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10024, new VarIdClass(VarId.DIAL_CALLREQUEST, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10025, new VarIdClass(VarId.GET_SIGNAL_LOST, VarIdType.WORD, 0, 0,"last")},
            { 10026, new VarIdClass(VarId.GET_RESTART, VarIdType.WORD, 0, 0,"last")},
            { 10029, new VarIdClass(VarId.DEV_OPERATION_MODE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10030, new VarIdClass(VarId.GPS_ON_OFF, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10037, new VarIdClass(VarId.GENERATE_ECALL, VarIdType.WORD, 0, 0,"last")},
            { 10039, new VarIdClass(VarId.GET_ECALL_CONTROL_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10040, new VarIdClass(VarId.GET_COORDS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10041, new VarIdClass(VarId.PARAM_RECV_BODY_NEW_VERS_FIRMWARE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10042, new VarIdClass(VarId.GET_CUST_VERS_ID_LAST, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10044, new VarIdClass(VarId.REQ_DIAGNOS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10046, new VarIdClass(VarId.USER_FLAG, VarIdType.WORD, 0, 0,"last")},
            { 10050, new VarIdClass(VarId.GET_PARAMS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10052, new VarIdClass(VarId.POINT_BACKLOG_SIZE, VarIdType.LONG, 0, 0,"last")},
            { 10054, new VarIdClass(VarId.PARAM_ACCUMULATOR_CALIB, VarIdType.FLOAT, 0, 0,"last")},
            { 10058, new VarIdClass(VarId.GET_SPK_VOLUME, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10059, new VarIdClass(VarId.GET_MIC_VOLUME, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10060, new VarIdClass(VarId.GET_IO_FLAGS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10064, new VarIdClass(VarId.GET_POINT_COUNT, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10072, new VarIdClass(VarId.GET_AXIS_DATAPACK, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10079, new VarIdClass(VarId.OUT_STATE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10080, new VarIdClass(VarId.GET_OUT_EVENT, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10087, new VarIdClass(VarId.GET_ACCEL_TASK_STATE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10089, new VarIdClass(VarId.GET_SRC_EVENT, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10090, new VarIdClass(VarId.GET_TRACK_BADROUTE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10091, new VarIdClass(VarId.GET_CUR_GPS_TAG, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10092, new VarIdClass(VarId.GET_RFID, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10101, new VarIdClass(VarId.GET_SPEED, VarIdType.WORD, 0, 0,"last")},
            { 10112, new VarIdClass(VarId.GET_VOLTAGE, VarIdType.WORD, 0, 0,"last")},
            { 10113, new VarIdClass(VarId.GET_CURRENT, VarIdType.WORD, 0, 0,"last")},
            { 10114, new VarIdClass(VarId.GET_PIN_9_VBAT, VarIdType.WORD, 0, 0,"last")},
            { 10115, new VarIdClass(VarId.GET_PIN_20_VEXT, VarIdType.WORD, 0, 0,"last")},
            { 10153, new VarIdClass(VarId.SEND_PACKET_TO_MAIN_CONTROLLER, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10202, new VarIdClass(VarId.SEND_NEW_VERSION_FIRMWARE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10204, new VarIdClass(VarId.SEND_PACKET_TO_GATE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10205, new VarIdClass(VarId.GET_BEAT_CONTROL_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10210, new VarIdClass(VarId.GET_MCC_CONTROL_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10214, new VarIdClass(VarId.GET_ACCEL_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10216, new VarIdClass(VarId.GET_TRACK_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10217, new VarIdClass(VarId.SET_DRIVERS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10220, new VarIdClass(VarId.GET_COPS_SETTINGS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10222, new VarIdClass(VarId.DEL_COPS_SETTINGS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10223, new VarIdClass(VarId.SET_LOG_STATE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10224, new VarIdClass(VarId.ERASE_BLACK_BOX, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10225, new VarIdClass(VarId.SET_INFO, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10228, new VarIdClass(VarId.GET_LOG_STATE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10230, new VarIdClass(VarId.GET_BAT_PERC, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10245, new VarIdClass(VarId.PUT_ICE_NTF, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10500, new VarIdClass(VarId.SET_CHANGE_ROLE_REQ, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10501, new VarIdClass(VarId.SET_AUTH_PARAMS_REQ, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10502, new VarIdClass(VarId.GET_AUTH_PARAMS_REQ, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10503, new VarIdClass(VarId.SET_PASSWORD_REQ, VarIdType.BYTE_ARRAY, 0, 0,"last")},
        };

        /// <summary>
        /// Consulted only for keys missing from possibleParameters. Keys 10039 and 10046 are in
        /// both tables, so their entries here are never returned by GetVarId nor listed. Some
        /// VarIds also sit under another key in the main table, e.g. GENERATE_ECALL as WORD at
        /// 10037 and as BYTE_ARRAY at 24; the accessors use the entry whose key equals the enum
        /// value.
        /// </summary>
        static readonly Dictionary<int, VarIdClass> possibleParametersConflict = new Dictionary<int, VarIdClass>()
        {
            { 24, new VarIdClass(VarId.GENERATE_ECALL, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 25, new VarIdClass(VarId.GET_ECALL_CONTROL_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 26, new VarIdClass(VarId.GET_CSQ, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 28, new VarIdClass(VarId.GET_BEAT_CONTROL_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 30, new VarIdClass(VarId.GET_GPS_BY_COOR, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 36, new VarIdClass(VarId.DIAL_CALLREQUEST, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 37, new VarIdClass(VarId.GET_MCC_CONTROL_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 38, new VarIdClass(VarId.GET_SMS, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 39, new VarIdClass(VarId.RFID_READER_TAG, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 40, new VarIdClass(VarId.GET_RFID_DRVLIST, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 41, new VarIdClass(VarId.GPS_ON_OFF, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 164, new VarIdClass(VarId.GET_PROFILE_DATA, VarIdType.BYTE_ARRAY, 0, 0,"last")},

            { 10011, new VarIdClass(VarId.GET_CHECKPOINT, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10039, new VarIdClass(VarId.GET_MOVE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10045, new VarIdClass(VarId.GPS_START_OFF, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10046, new VarIdClass(VarId.GPS_STOP_OFF, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10047, new VarIdClass(VarId.CHANGE_MODE_TASK, VarIdType.BYTE_ARRAY, 0, 0,"last")},
            { 10048, new VarIdClass(VarId.BAD_ROUTE, VarIdType.BYTE_ARRAY, 0, 0,"last")},
        };

        /// <summary>
        /// Returns a fresh copy so callers can fill in data without touching the shared template;
        /// the copy starts with an empty data list and WasReaded false. Unknown ids give null, and
        /// the typed accessors of VarIdClass then fail on that null.
        /// </summary>
        public static VarIdClass GetVarId(int id)
        {
            if (possibleParameters.ContainsKey(id))
            {
                return possibleParameters[id].Clone();
            }
            else if (possibleParametersConflict.ContainsKey(id))
            {
                return possibleParametersConflict[id].Clone();
            }
            return null;
        }

        /// <summary>
        /// Returns the stored template objects themselves, not clones. Main-table entries come
        /// first, then conflict entries whose key the main table lacks. Changing a public field
        /// such as Version on a returned item changes the table entry and every later GetVarId
        /// clone of it.
        /// </summary>
        public static List<VarIdClass> GetpossibleParametersList()
        {
            List<VarIdClass> varIdList = new List<VarIdClass>();
            List<int> nonConflictIds = new List<int>();

            foreach (var item in possibleParameters)
            {
                varIdList.Add(item.Value);
                nonConflictIds.Add(item.Key);
            }
            foreach (var item in possibleParametersConflict)
            {
                if (!nonConflictIds.Contains(item.Key))
                {
                    varIdList.Add(item.Value);
                }
            }
            return varIdList;
        }
    }

    /// <summary>
    /// One parameter: its VarId, its value type and its value as raw bytes. The type given at
    /// construction is replaced by the table's type whenever a typed getter or setter, or
    /// GetTextViewOfData, runs.
    /// </summary>
    public class VarIdClass
    {


        /// <summary>
        /// GetStringData stops at the first byte equal to either of these.
        /// </summary>
        const byte zeroByte = (byte)0;
        const byte emptyFlashByte = (byte)0xff;

        readonly System.Text.Encoding win1251 = System.Text.Encoding.GetEncoding("windows-1251");

        /// <summary>
        /// GetTextViewOfData throws while the id is still UNDEFINED.
        /// </summary>
        VarId id = VarId.UNDEFINED;
        /// <summary>
        /// Enum member name; for a numeric value with no named member, the enum's ToString yields
        /// the number itself.
        /// </summary>
        public string Name
        {
            get { return id.ToString(); }
        }

        /// <summary>
        /// The numeric value, " - ", then the member name.
        /// </summary>
        public string LongName
        {
            get { return $"{(int)id} - {id.ToString()}"; }
        }

        public int IdNum
        { get { return (int)id; } }
        public VarId Id
        {
            get { return id; }
        }

        VarIdType type = VarIdType.STRING;
        public VarIdType Type
        {
            get
            {
                return type;
            }
        }

        public string Version = "last";

        int length = 0;
        int address = 0;

        /// <summary>
        /// Raw value bytes. Numbers are stored and read with BitConverter, so their byte order is
        /// the machine's: least significant first on little-endian hardware.
        /// </summary>
        List<byte> data = new List<byte>();
        public bool WasReaded = false;

        public VarIdClass()
        {

        }
        public VarIdClass(VarId id)
        {
            this.id = id;
        }
        /// <summary>
        /// The text must be a decimal integer. Convert.ToInt32 throws FormatException otherwise and
        /// returns 0 for null. The type stays STRING until a typed method reloads it from the
        /// tables.
        /// </summary>
        public VarIdClass(string id)
        {
            this.id = (VarId)Convert.ToInt32(id);
        }
        public VarIdClass(VarId id, VarIdType type, int length, int address,string version)
        {
            this.id = id;
            this.type = type;
            this.length = length;
            this.address = address;
            this.Version = version;
        }

        /// <summary>
        /// Copies identity and metadata only; data and WasReaded start fresh through their field
        /// initialisers.
        /// </summary>
        public VarIdClass Clone()
        {
            return new VarIdClass() { id = this.id, type = this.type, length = this.length, address = this.address,Version=this.Version };
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by the caller alter the stored value.
        /// </summary>
        public List<byte> GetBytes()
        {
            return this.data;
        }
        /// <summary>
        /// Appends bytes without clearing, from startDataIndex up to but not including the packet's
        /// last byte. Example: a 10-byte packet with start 6 adds bytes 6, 7 and 8. A start at or
        /// beyond Count-1 adds nothing, and calling twice keeps both runs.
        /// </summary>
        internal void FillData(List<byte> packet, int startDataIndex)
        {
            for (int i = startDataIndex; i < packet.Count - 1; i++)
            {
                this.data.Add(packet[i]);
            }
        }
        /// <summary>
        /// One char per byte up to the first 0x00 or 0xFF; bytes 41 42 00 43 give "AB".
        /// </summary>
        public string GetStringData()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.data.Count; i++)
            {
                if (this.data[i] == zeroByte || this.data[i] == emptyFlashByte)
                {
                    break;
                }
                sb.Append((char)this.data[i]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Decodes the bytes before the first zero as code page 1251. Data with no zero byte at all
        /// yields "", so the value must carry the terminator that SetWin1251StringData adds.
        /// </summary>
        public string GetWin1251StringData()
        {
            for (int i = 0; i < this.data.Count; i++)
            {
                if (this.data[i] == zeroByte)
                {
                    return this.win1251.GetString(this.data.ToArray(), 0, i);
                }
            }
            return "";
        }
        /// <summary>
        /// Reloads the type from the tables first. For an id missing from them, GetVarId returns
        /// null and reading its type throws NullReferenceException. WORD reads the first 2 bytes
        /// and LONG the first 4; extra bytes are ignored. On little-endian hardware, bytes 34 12
        /// give 4660.
        /// </summary>
        public uint GetUIntData()
        {
            this.type = VarFiller.GetVarId(this.IdNum).type;
            switch (this.type)
            {
                case VarIdType.WORD:
                    if (this.data.Count >= sizeof(UInt16))
                    {
                        return BitConverter.ToUInt16(this.data.ToArray(), 0);
                    }
                    throw new Exception($"not enough data for {this.type}");
                case VarIdType.LONG:
                    if (this.data.Count >= sizeof(UInt32))
                    {
                        return BitConverter.ToUInt32(this.data.ToArray(), 0);
                    }
                    throw new Exception($"not enough data for {this.type}");
                default:
                    throw new Exception($"VarId GetUIntData missing for {this.type}");
            }
        }

        /// <summary>
        /// Signed counterpart of GetUIntData: as a WORD, bytes FF FF give -1 rather than 65535.
        /// </summary>
        public int GetIntData()
        {
            this.type = VarFiller.GetVarId(this.IdNum).type;
            switch (this.type)
            {
                case VarIdType.WORD:
                    if (this.data.Count >= sizeof(Int16))
                    {
                        return BitConverter.ToInt16(this.data.ToArray(), 0);
                    }
                    throw new Exception($"not enough data for {this.type}");
                case VarIdType.LONG:
                    if (this.data.Count >= sizeof(Int32))
                    {
                        return BitConverter.ToInt32(this.data.ToArray(), 0);
                    }
                    throw new Exception($"not enough data for {this.type}");
                default:
                    throw new Exception($"VarId GetIntData missing for {this.type}");
            }
        }

        /// <summary>
        /// Accepts only FLOAT and widens the 4-byte single to double; parameters typed DOUBLE throw
        /// here.
        /// </summary>
        public double GetFloatData()
        { 
            this.type = VarFiller.GetVarId(this.IdNum).type;
            switch (this.type)
            {
                case VarIdType.FLOAT:
                    if (this.data.Count >= sizeof(float))
                    {
                        return BitConverter.ToSingle(this.data.ToArray(), 0);
                    }
                    throw new Exception($"not enough data for {this.type}");
                default:
                    throw new Exception($"VarId GetFloatData missing for {this.type}");
            }
        }


        /// <summary>
        /// Renders the value as text according to its registered type. Unlike the typed getters, an
        /// id missing from the tables returns "" instead of failing, while UNDEFINED throws.
        /// Numbers use the current culture's formatting.
        /// </summary>
        public string GetTextViewOfData()
        {
            if (this.id == VarId.UNDEFINED)
            {
                throw new Exception("id is not defined");
            }

            VarIdClass varId = VarFiller.GetVarId((int)this.id);
            if(varId != null)
            {
                this.type = varId .type;
            }
            else
            {
                return "";
            }

            switch (this.type)
            {
                case VarIdType.WORD:
                    if (this.data.Count >= sizeof(UInt16))
                    {
                        return BitConverter.ToUInt16(this.data.ToArray(), 0).ToString();
                    }
                    throw new Exception($"not enough data for {this.type}");
                case VarIdType.LONG:
                    if (this.data.Count >= sizeof(UInt32))
                    {
                        return BitConverter.ToUInt32(this.data.ToArray(), 0).ToString();
                    }
                    throw new Exception($"not enough data for {this.type}");
                case VarIdType.STRING:
                    // STRING stops at the first 0x00 or 0xFF, whereas BYTE_ARRAY below turns every
                    // byte into a char, zeros included.
                    return this.GetStringData();
                case VarIdType.FLOAT:
                    if (this.data.Count >= sizeof(float))
                    {
                        return BitConverter.ToSingle(this.data.ToArray(), 0).ToString();
                    }
                    throw new Exception($"not enough data for {this.type}");
                case VarIdType.DOUBLE:
                    if (this.data.Count >= sizeof(double))
                    {
                        return BitConverter.ToDouble(this.data.ToArray(), 0).ToString();
                    }
                    throw new Exception($"not enough data for {this.type}");
                case VarIdType.BYTE_ARRAY:
                    StringBuilder result = new StringBuilder();
                    for (int i = 0; i < this.data.Count; i++)
                    {
                        result.Append((char)this.data[i]);
                    }
                    return result.ToString();
                default:
                    throw new Exception($"VarId GetTextViewOfData missing for {this.type}");
            }
        }

        /// <summary>
        /// Replaces data with one byte per char plus a 0 terminator, so "AB" becomes 41 42 00;
        /// GetStringData stops at that terminator.
        /// </summary>
        public void SetStringData(string text)
        {
            this.data.Clear();
            for (int i = 0; i < text.Length; i++)
            {
                this.data.Add((byte)text[i]);
            }
            this.data.Add(0);
        }
        /// <summary>
        /// Counterpart of GetWin1251StringData, which needs the trailing zero to return anything.
        /// </summary>
        public void SetWin1251StringData(string text)
        {
            this.data.Clear();
            this.data.AddRange(this.win1251.GetBytes(text));
            this.data.Add(0);
        }


        /// <summary>
        /// Stores 2 bytes in BitConverter order with no type or range check; SetUIntValue calls it
        /// only after validating the range.
        /// </summary>
        public void SetUShortData(UInt16 val)
        {
            this.data.Clear();
            this.data.AddRange(BitConverter.GetBytes(val));
        }
        /// <summary>
        /// Picks the encoding from the registered type. WORD accepts 0 to 65535 as 2 bytes (70000
        /// throws ArgumentOutOfRangeException), LONG stores any uint as 4 bytes, and other types
        /// throw. Like the getters, it needs the id to be in the tables.
        /// </summary>
        public void SetUIntValue(UInt32 val)
        {
            this.type = VarFiller.GetVarId(this.IdNum).type;
            switch (this.type)
            {
                case VarIdType.WORD:
                    if (val >= 0 && val <= UInt16.MaxValue)
                    {
                        this.SetUShortData((ushort)val);
                        return;
                    }
                    throw new ArgumentOutOfRangeException($"OutOfRange for {this.type}");
                case VarIdType.LONG:
                    this.SetUIntData(val);
                    return;
                default:
                    throw new Exception($"VarId SetValue missing for {this.type}");
            }
        }

        /// <summary>
        /// Signed counterpart: WORD accepts -32768 to 32767 (40000 throws), and LONG stores any int
        /// as 4 bytes.
        /// </summary>
        public void SetIntValue(int val)
        {
            this.type = VarFiller.GetVarId(this.IdNum).type;
            switch (this.type)
            {
                case VarIdType.WORD:
                    if (val >= Int16.MinValue && val <= Int16.MaxValue)
                    {
                        this.SetShortData((short)val);
                        return;
                    }
                    throw new ArgumentOutOfRangeException($"OutOfRange for {this.type}");
                case VarIdType.LONG:
                    this.SetIntData(val);
                    return;
                default:
                    throw new Exception($"VarId SetValue missing for {this.type}");
            }
        }

        /// <summary>
        /// This and the raw setters below replace data with the value's BitConverter bytes and skip
        /// the type lookup. They also work for unregistered ids, and they store whatever size they
        /// are given, even one that differs from the registered type.
        /// </summary>
        public void SetUIntData(UInt32 val)
        {
            this.data.Clear();
            this.data.AddRange(BitConverter.GetBytes(val));
        }
        public void SetShortData(Int16 val)
        {
            this.data.Clear();
            this.data.AddRange(BitConverter.GetBytes(val));
        }
        public void SetIntData(Int32 val)
        {
            this.data.Clear();
            this.data.AddRange(BitConverter.GetBytes(val));
        }
        public void SetFloatData(float val)
        {
            this.data.Clear();
            this.data.AddRange(BitConverter.GetBytes(val));
        }
        /// <summary>
        /// Narrows to float and stores 4 bytes, matching the FLOAT readers; precision beyond single
        /// is lost, so 0.1 reads back as about 0.10000000149.
        /// </summary>
        public void SetFloatData(double val)
        {
            this.SetFloatData((float)val);
        }
        /// <summary>
        /// Stores 8 bytes, which GetTextViewOfData reads back for DOUBLE parameters.
        /// </summary>
        public void SetDoubleData(double val)
        {
            this.data.Clear();
            this.data.AddRange(BitConverter.GetBytes(val));
        }
        /// <summary>
        /// Copies the elements, so later changes to the caller's list do not affect the stored
        /// value. A null list makes AddRange throw after data has already been cleared.
        /// </summary>
        public void SetByteArrayData(List<byte> bytes)
        {
            this.data.Clear();
            this.data.AddRange(bytes);
        }
        /// <summary>
        /// Like SetStringData but without the terminator; for chars up to 0xFF it is the inverse of
        /// the BYTE_ARRAY case of GetTextViewOfData.
        /// </summary>
        public void SetByteArrayDataFromText(string text)
        {
            this.data.Clear();
            for (int i = 0; i < text.Length; i++)
            {
                this.data.Add((byte)text[i]);
            }
        }


    }
}
