/*
 * Assigns fixed short numbers to message types and turns a number back into its name as text. The
 * codes sit between 900 and 1999, grouped by function, with unassigned gaps between groups.
 * toString maps a code to its constant's name through one switch. Any number without a case comes
 * back as "UNKNOWN", including the gaps and the two range limits. Two pairs of names share a
 * value, and a switch can list at most one name from each pair.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg {

    /// <summary>
    /// The class has no access modifier, so it is internal to its assembly. Because every member is
    /// const, callers compile the numbers into their own code rather than reading a field at run
    /// time.
    /// </summary>
    class MessageTypes {
        /// <summary>
        /// Lower limit of the code range, not a message itself; it has no case in toString, so
        /// toString(900) returns "UNKNOWN". Every code defined below lies between this value and
        /// MAX_MESSAGE_TYPE.
        /// </summary>
        public const short MIN_MESSAGE_TYPE                 = 900;

        /// <summary>
        /// The first block runs from 950 to 1000 with holes, and 950 is the lowest number toString
        /// recognises.
        /// </summary>
        public const short CLIENTREQUEST                    = 950;
        /// <summary>
        /// CONNECTASK (951), CONNECTGRANT (952) and ALIVE (984) are also declared as int constants
        /// in BbcommV0Message; changing a number here without changing it there makes the two
        /// classes disagree.
        /// </summary>
        public const short CONNECTASK                       = 951;
        public const short CONNECTGRANT                     = 952;
        public const short DISCONNECT                       = 953;
        public const short NOTIFICATION                     = 954;
        public const short ECHOCOMM                         = 955;
        public const short ERRORCOMM                        = 956;
        public const short ERRORBBDB                        = 957;
        /// <summary>
        /// 958 to 960 are skipped, so they have no name and toString reports them as UNKNOWN.
        /// </summary>
        public const short RESETCOMM                        = 961;
        public const short SERVERRESPONSE                   = 962;
        public const short NOTIFY_LUW                       = 963;
        /// <summary>
        /// 964 is likewise unassigned between NOTIFY_LUW and TICKDATA, as are 966 to 969 before
        /// TRACEDB.
        /// </summary>
        public const short TICKDATA                         = 965;
        public const short TRACEDB                          = 970;
        public const short TRACECOMM                        = 971;
        public const short LOOKUPADDRESS                    = 972;
        public const short LOOKUPRESPONSE                   = 973;
        /// <summary>
        /// 974 to 979 are unassigned before HEARTBEAT.
        /// </summary>
        public const short HEARTBEAT                        = 980;
        public const short WAITSELECT                       = 981;
        public const short SENDACCUM                        = 982;
        public const short PEERFLAGS                        = 983;
        /// <summary>
        /// ALIVE (984) is a different code from ALIVE_REQUEST and ALIVE_RESPONSE (1280 and 1281) at
        /// the end of the table; 985 is unassigned.
        /// </summary>
        public const short ALIVE                            = 984;
        public const short REPORTCOMM                       = 986;
        public const short REPORTDB                         = 987;
        public const short KILLUSER                         = 988;
        /// <summary>
        /// 989 and 992 are unassigned on either side of the exit codes.
        /// </summary>
        public const short EXITCOMM                         = 990;
        public const short EXITDB                           = 991;
        /// <summary>
        /// COMMPARMSET and its alias SETVALUES share 993, which has no case in toString, so
        /// toString(993) returns "UNKNOWN". 994 is unassigned.
        /// </summary>
        public const short COMMPARMSET                      = 993;
        /// <summary>
        /// SETVALUES is defined from COMMPARMSET rather than as a literal, so both always read 993.
        /// A switch cannot list both, because C# rejects two case labels with the same constant
        /// value.
        /// </summary>
        public const short SETVALUES                        = COMMPARMSET;
        public const short ROUTEADD                         = 995;
        public const short ROUTEDELETE                      = 996;
        public const short ROUTEREPLACE                     = 997;
        public const short ROUTEFILE                        = 998;
        public const short REROUTEREQUEST                   = 999;
        /// <summary>
        /// 1000 closes the first block; 1001 to 1023 are unassigned, and the controller codes start
        /// at 1024.
        /// </summary>
        public const short SEND_TEST_WRAP_TICK              = 1000;

        /// <summary>
        /// The controller codes fill 1024 to 1031 without gaps, and the cookie codes carry straight
        /// on from 1032.
        /// </summary>
        public const short CONTROLLER_HEARTBEAT             = 1024;
        public const short CONTROLLER_VERSION               = 1025;
        public const short CONTROLLER_LUW                   = 1026;
        public const short CONTROLLER_TICKDATA              = 1027;
        public const short CONTROLLER_SUBSCRIBE             = 1028;
        public const short CONTROLLER_UNSUBSCRIBE           = 1029;
        public const short CONTROLLER_MISCTEXT              = 1030;
        public const short CONTROLLER_RESUBSCRIBE           = 1031;


        public const short COOKIEON                         = 1032; //enable cookie
        public const short COOKIEOFF                        = 1033; //turn off cookie
        public const short COOKIESTATS                      = 1034; //request for cookies statistics
        public const short COOKIEFLAGS                      = 1035; //cookies collection flags

        /// <summary>
        /// GENERATE_TICK takes 1036, directly after the cookie codes.
        /// </summary>
        public const short GENERATE_TICK                    = 1036;

        /// <summary>
        /// The request and response trace codes are adjacent, 1037 and 1038.
        /// </summary>
        public const short TRACE_SVC_RT_REQUEST             = 1037;
        public const short TRACE_SVC_RT_RESPONSE            = 1038;

        /// <summary>
        /// 1039 to 1049 are unassigned; from 1050 the codes run without gaps through 1066.
        /// </summary>
        public const short SOBSTATUS                        = 1050;
        public const short CONTROLSOB                       = 1051;
        public const short WATCH_EVENT_REQUEST              = 1052;
        public const short WATCH_EVENT_REPORT               = 1053;
        public const short RE_READ_WRAPFILE                 = 1054;
        public const short BBC_CONTROL_REQ                  = 1055;
        public const short BBC_CONTROL_RESP                 = 1056;
        public const short BBCOMMCONFIG                     = 1057;
        public const short DOWNSTREAM_SESSION_MSG           = 1058;
        public const short UPSTREAM_SESSION_MSG             = 1059;
        public const short UPSTREAM_SESSION_DOWN_MSG        = 1060;
        public const short CLIENT_SESSION_LOST_MSG          = 1061;
        public const short RETURN2SERVER_SESSION_MSG        = 1062;
        public const short RETURN2CLIENT_SESSION_MSG        = 1063;
        public const short UPSTREAM_SESSION_UP_MSG          = 1064;
        public const short BBCOMM_QUERY_REQUEST             = 1065;
        public const short BBCOMM_QUERY_RESPONSE            = 1066;
        /// <summary>
        /// 1099 stands apart from the 1050 block, with 1067 to 1098 unassigned.
        /// </summary>
        public const short RESUME_ON_DEMAND                 = 1099;

        /// <summary>
        /// CONTROL_SSL (1100) is alone; 1101 to 1199 are unassigned, and the TLS and client-stop
        /// codes start again at 1200.
        /// </summary>
        public const short CONTROL_SSL                      = 1100;
        public const short START_TLS                        = 1200;
        public const short SSL_AUTH_RESPONSE                = 1201;
        public const short STOP_TLS                         = 1202;
        public const short STOP_TLS_ACK                     = 1203;
        public const short APISLERROR                       = 1204;
        public const short STOP_CLIENT                      = 1205;

        /// <summary>
        /// From 1206 the numbering is contiguous through 1228, and a response is mostly the next
        /// number after its request. For example, RESOLVE_REQUEST is 1206 and RESOLVE_RESPONSE is
        /// 1207.
        /// </summary>
        public const short RESOLVE_REQUEST                  = 1206;
        public const short RESOLVE_RESPONSE                 = 1207;
        public const short SUBSCRIPTION_REQUEST             = 1208;
        public const short SUBSCRIPTION_RESPONSE            = 1209;
        public const short UNSUBSCRIPTION_REQUEST           = 1210;
        public const short UNSUBSCRIPTION_RESPONSE          = 1211;
        public const short SUBSCRIPTION_LOST                = 1212;
        public const short SUBSCRIPTION_DATA                = 1213;
        public const short REQUEST                          = 1214;
        public const short RESPONSE                         = 1215;

        public const short RESUBSCRIPTION_REQUEST           = 1216;
        public const short RESUBSCRIPTION_RESPONSE          = 1217;

        /// <summary>
        /// The SAP codes take 1218 to 1224: two request/response pairs, then three indications with
        /// no paired response code.
        /// </summary>
        public const short SAP_REGISTRATION_REQUEST         = 1218;
        public const short SAP_REGISTRATION_RESPONSE        = 1219;
        public const short SAP_DEREGISTRATION_REQUEST       = 1220;
        public const short SAP_DEREGISTRATION_RESPONSE      = 1221;
        public const short SAP_SERVICESTATECHANGE_INDICATION                   = 1222;
        public const short SAP_REROUTE_INDICATION           = 1223;
        public const short SAP_LOAD_INDICATION              = 1224;
        public const short RESUBMIT                         = 1225;
        public const short CANCEL                           = 1226;

        /// <summary>
        /// AUTHORIZATION_REQUEST and AUTHORIZATION_RESPONSE (1227 and 1228) are distinct from the
        /// V2 pair at 1244 and 1245; a V2 message does not print as one of these.
        /// </summary>
        public const short AUTHORIZATION_REQUEST            = 1227;
        public const short AUTHORIZATION_RESPONSE           = 1228;

        /// <summary>
        /// 1229 to 1234 are unassigned, so AUTHORIZATION_UPDATE is not adjacent to the
        /// authorization pair above. From 1235 through 1281 every number is assigned.
        /// </summary>
        public const short AUTHORIZATION_UPDATE             = 1235;

        /* Status message contains the node info */
        public const short NODE_STATUS                      = 1236;

        /* Ack message contains ack status and id of the message being ack'd to client/server */
        public const short ACK_MESSAGE                      = 1237;

        /* Ping and Ping Response used by user components to check for connectivity */
        public const short PING_REQUEST                     = 1238;
        /// <summary>
        /// PING_RESPONSE is the number right after PING_REQUEST (1238 and 1239), matching the
        /// request-then-response pattern used elsewhere.
        /// </summary>
        public const short PING_RESPONSE                    = 1239;

        public const short APIAUTHSVC_PROTOCOL_MSG          = 1240;
        public const short SESSION_REVOCATION               = 1241;
        public const short ENABLE_ADMIN_THREAD              = 1242;

        public const short COMPACT_SUBSCRIPTION_DATA        = 1243;

        /// <summary>
        /// The V2 authorization pair has its own codes, 1244 and 1245, separate from the pair at
        /// 1227 and 1228.
        /// </summary>
        public const short AUTHORIZATION_V2_REQUEST         = 1244;
        public const short AUTHORIZATION_V2_RESPONSE        = 1245;

        public const short TRACE_STATUS                     = 1246;

        /* Echo request and response */
        public const short ECHO_REQUEST                     = 1247;
        public const short ECHO_RESPONSE                    = 1248;

        public const short TRACE_SUBSCRIPTION_REQUEST       = 1249;
        public const short TRACE_SUBSCRIPTION_RESPONSE      = 1250;

        public const short APICD_COMMAND                    = 1251;
        public const short SERVICE_STATE_INDICATION         = 1252;
        public const short ADMIN_DATA                       = 1253;

        /// <summary>
        /// The topic codes span 1254 to 1261, which is eight values for nine names, because
        /// ADD_TOPIC repeats 1256.
        /// </summary>
        public const short ACTIVATE_TOPIC			        = 1254;
        public const short DEACTIVATE_TOPIC			        = 1255;
        public const short CREATE_TOPIC_REQUEST		        = 1256;
        /// <summary>
        /// ADD_TOPIC shares 1256 with CREATE_TOPIC_REQUEST. toString lists only
        /// CREATE_TOPIC_REQUEST, so a message sent as ADD_TOPIC is reported as
        /// "CREATE_TOPIC_REQUEST", and the two cannot be told apart by number.
        /// </summary>
        public const short ADD_TOPIC      			        = 1256;
        public const short DELETE_TOPIC			            = 1257;
        public const short LOOKUP_TOPIC			            = 1258;
        public const short LOOKUP_TOPIC_RESPONSE		    = 1259;
        public const short RECAP_REQUEST			        = 1260;
        /// <summary>
        /// The response to CREATE_TOPIC_REQUEST is 1261, five numbers after the request rather than
        /// the next one, since 1257 to 1260 hold the delete, lookup and recap codes.
        /// </summary>
        public const short CREATE_TOPIC_RESPONSE	 	    = 1261;

        /// <summary>
        /// The service registration codes use 1262 to 1264: a request/response pair, then a
        /// deregistration code with no response.
        /// </summary>
        public const short REGISTER_SERVICE_REQUEST		    = 1262;
        public const short REGISTER_SERVICE_RESPONSE		= 1263;
        public const short DEREGISTER_SERVICE			    = 1264;

        public const short PLATFORM_REPLICATION            = 1265;
        public const short PLATFORM_REPLICATION_CACHECONTENT = 1266;

        /// <summary>
        /// These four codes (1267 to 1270) are separate from the similar request codes;
        /// RECAP_REQUESTED (1270) differs from RECAP_REQUEST (1260), and each prints under its own
        /// name.
        /// </summary>
        public const short TOPIC_SUBSCRIBED				    = 1267;
        public const short TOPIC_RESUBSCRIBED			    = 1268;
        public const short TOPIC_UNSUBSCRIBED			    = 1269;
        public const short RECAP_REQUESTED				    = 1270;

        /// <summary>
        /// The pre-subscription registration code at 1271 has no response code of its own; 1272 and
        /// 1273 follow it directly.
        /// </summary>
        public const short REGISTER_PRE_SUBSCRIPTION_SERVICE_REQUEST = 1271;
        public const short SUBSCRIPTION_REBALANCE						= 1272;
        public const short SUB_SERVICE_CODE_STATUS					= 1273;

        /// <summary>
        /// The three registration pairs from here each use consecutive numbers, request then
        /// response: 1274/1275, 1276/1277 and 1278/1279.
        /// </summary>
        public const short REGISTER_SUBSCRIPTION_SERVICE_REQUEST	= 1274;
        public const short REGISTER_SUBSCRIPTION_SERVICE_RESPONSE	= 1275;

        public const short REGISTER_RESOLVE_SERVICE_REQUEST		    = 1276;
        public const short REGISTER_RESOLVE_SERVICE_RESPONSE		= 1277;

        public const short REGISTER_REQUEST_SERVICE_REQUEST		    = 1278;
        public const short REGISTER_REQUEST_SERVICE_RESPONSE		= 1279;

        /* Alive request/response */
        public const short ALIVE_REQUEST                            = 1280;
        /// <summary>
        /// ALIVE_RESPONSE (1281) is the highest defined message code; 1282 to 1998 are unassigned.
        /// </summary>
        public const short ALIVE_RESPONSE                           = 1281;

        /// <summary>
        /// Upper limit of the code range. Like MIN_MESSAGE_TYPE, it is not a message, and
        /// toString(1999) returns "UNKNOWN".
        /// </summary>
        public const short MAX_MESSAGE_TYPE                         = 1999;

        /// <summary>
        /// Returns the constant's name for a message code, or "UNKNOWN" when no case matches. The
        /// parameter is int while the constants are short: a short argument widens to int, and each
        /// short case label converts to int at compile time. So toString(MessageTypes.PING_REQUEST)
        /// gives "PING_REQUEST". Any int is accepted, including negatives or values beyond short's
        /// range such as 70000, and such values fall to the default. The name differs from
        /// object.ToString only in case, so it is a separate static method that neither overrides
        /// nor hides it.
        /// </summary>
        public static string toString( int msgType ) {
            // Every case returns a string literal at once, so no case falls through and the result
            // is never null. Each returned text is typed out separately from its constant, so
            // renaming a constant leaves its string unchanged.
            switch (msgType) {
                case CLIENTREQUEST:
                    return "CLIENTREQUEST";
                // BbcommV0Message.CONNECTASK is also 951 and reaches this case as well, as does
                // its CONNECTGRANT (952) on the next one.
                case CONNECTASK:
                    return "CONNECTASK";
                case CONNECTGRANT:
                    return "CONNECTGRANT";
                case DISCONNECT:
                    return "DISCONNECT";
                case NOTIFICATION:
                    return "NOTIFICATION";
                case ECHOCOMM:
                    return "ECHOCOMM";
                case ERRORCOMM:
                    return "ERRORCOMM";
                case ERRORBBDB:
                    return "ERRORBBDB";
                case RESETCOMM:
                    return "RESETCOMM";
                case SERVERRESPONSE:
                    return "SERVERRESPONSE";
                case NOTIFY_LUW:
                    return "NOTIFY_LUW";
                case TICKDATA:
                    return "TICKDATA";
                case TRACEDB:
                    return "TRACEDB";
                case TRACECOMM:
                    return "TRACECOMM";
                case LOOKUPADDRESS:
                    return "LOOKUPADDRESS";
                case LOOKUPRESPONSE:
                    return "LOOKUPRESPONSE";
                case HEARTBEAT:
                    return "HEARTBEAT";
                case WAITSELECT:
                    return "WAITSELECT";
                case SENDACCUM:
                    return "SENDACCUM";
                case PEERFLAGS:
                    return "PEERFLAGS";
                // Both MessageTypes.ALIVE and BbcommV0Message.ALIVE are 984, so either produces
                // "ALIVE" here.
                case ALIVE:
                    return "ALIVE";
                case REPORTCOMM:
                    return "REPORTCOMM";
                case REPORTDB:
                    return "REPORTDB";
                case KILLUSER:
                    return "KILLUSER";
                case EXITCOMM:
                    return "EXITCOMM";
                case EXITDB:
                    return "EXITDB";
                // The switch moves from EXITDB (991) straight to ROUTEADD (995); 993 has no case.
                case ROUTEADD:
                    return "ROUTEADD";
                case ROUTEDELETE:
                    return "ROUTEDELETE";
                case ROUTEREPLACE:
                    return "ROUTEREPLACE";
                case ROUTEFILE:
                    return "ROUTEFILE";
                case REROUTEREQUEST:
                    return "REROUTEREQUEST";
                case SEND_TEST_WRAP_TICK:
                    return "SEND_TEST_WRAP_TICK";
                case CONTROLLER_HEARTBEAT:
                    return "CONTROLLER_HEARTBEAT";
                case CONTROLLER_VERSION:
                    return "CONTROLLER_VERSION";
                case CONTROLLER_LUW:
                    return "CONTROLLER_LUW";
                case CONTROLLER_TICKDATA:
                    return "CONTROLLER_TICKDATA";
                case CONTROLLER_SUBSCRIBE:
                    return "CONTROLLER_SUBSCRIBE";
                case CONTROLLER_UNSUBSCRIBE:
                    return "CONTROLLER_UNSUBSCRIBE";
                case CONTROLLER_MISCTEXT:
                    return "CONTROLLER_MISCTEXT";
                case CONTROLLER_RESUBSCRIBE:
                    return "CONTROLLER_RESUBSCRIBE";
                case COOKIEON:
                    return "COOKIEON";
                case COOKIEOFF:
                    return "COOKIEOFF";
                case COOKIESTATS:
                    return "COOKIESTATS";
                case COOKIEFLAGS:
                    return "COOKIEFLAGS";
                case GENERATE_TICK:
                    return "GENERATE_TICK";
                case TRACE_SVC_RT_REQUEST:
                    return "TRACE_SVC_RT_REQUEST";
                case TRACE_SVC_RT_RESPONSE:
                    return "TRACE_SVC_RT_RESPONSE";
                case SOBSTATUS:
                    return "SOBSTATUS";
                case CONTROLSOB:
                    return "CONTROLSOB";
                case WATCH_EVENT_REQUEST:
                    return "WATCH_EVENT_REQUEST";
                case WATCH_EVENT_REPORT:
                    return "WATCH_EVENT_REPORT";
                case RE_READ_WRAPFILE:
                    return "RE_READ_WRAPFILE";
                case BBC_CONTROL_REQ:
                    return "BBC_CONTROL_REQ";
                case BBC_CONTROL_RESP:
                    return "BBC_CONTROL_RESP";
                case BBCOMMCONFIG:
                    return "BBCOMMCONFIG";
                case DOWNSTREAM_SESSION_MSG:
                    return "DOWNSTREAM_SESSION_MSG";
                case UPSTREAM_SESSION_MSG:
                    return "UPSTREAM_SESSION_MSG";
                case UPSTREAM_SESSION_DOWN_MSG:
                    return "UPSTREAM_SESSION_DOWN_MSG";
                case CLIENT_SESSION_LOST_MSG:
                    return "CLIENT_SESSION_LOST_MSG";
                case RETURN2SERVER_SESSION_MSG:
                    return "RETURN2SERVER_SESSION_MSG";
                case RETURN2CLIENT_SESSION_MSG:
                    return "RETURN2CLIENT_SESSION_MSG";
                case UPSTREAM_SESSION_UP_MSG:
                    return "UPSTREAM_SESSION_UP_MSG";
                case BBCOMM_QUERY_REQUEST:
                    return "BBCOMM_QUERY_REQUEST";
                case BBCOMM_QUERY_RESPONSE:
                    return "BBCOMM_QUERY_RESPONSE";
                case RESUME_ON_DEMAND:
                    return "RESUME_ON_DEMAND";
                case CONTROL_SSL:
                    return "CONTROL_SSL";
                case START_TLS:
                    return "START_TLS";
                case SSL_AUTH_RESPONSE:
                    return "SSL_AUTH_RESPONSE";
                case STOP_TLS:
                    return "STOP_TLS";
                case STOP_TLS_ACK:
                    return "STOP_TLS_ACK";
                case APISLERROR:
                    return "APISLERROR";
                case STOP_CLIENT:
                    return "STOP_CLIENT";
                case RESOLVE_REQUEST:
                    return "RESOLVE_REQUEST";
                case RESOLVE_RESPONSE:
                    return "RESOLVE_RESPONSE";
                case SUBSCRIPTION_REQUEST:
                    return "SUBSCRIPTION_REQUEST";
                case SUBSCRIPTION_RESPONSE:
                    return "SUBSCRIPTION_RESPONSE";
                case UNSUBSCRIPTION_REQUEST:
                    return "UNSUBSCRIPTION_REQUEST";
                case UNSUBSCRIPTION_RESPONSE:
                    return "UNSUBSCRIPTION_RESPONSE";
                case SUBSCRIPTION_LOST:
                    return "SUBSCRIPTION_LOST";
                case SUBSCRIPTION_DATA:
                    return "SUBSCRIPTION_DATA";
                case REQUEST:
                    return "REQUEST";
                case RESPONSE:
                    return "RESPONSE";
                case RESUBSCRIPTION_REQUEST:
                    return "RESUBSCRIPTION_REQUEST";
                case RESUBSCRIPTION_RESPONSE:
                    return "RESUBSCRIPTION_RESPONSE";
                // RESUBMIT and CANCEL come here, before the SAP cases for 1218 to 1224 further
                // down, so the cases are not in strict numeric order. Reordering them changes no
                // result, because case values in one switch are unique.
                case RESUBMIT:
                    return "RESUBMIT";
                case CANCEL:
                    return "CANCEL";
                case AUTHORIZATION_REQUEST:
                    return "AUTHORIZATION_REQUEST";
                case AUTHORIZATION_RESPONSE:
                    return "AUTHORIZATION_RESPONSE";
                case AUTHORIZATION_UPDATE:
                    return "AUTHORIZATION_UPDATE";
                case NODE_STATUS:
                    return "NODE_STATUS";
                case ACK_MESSAGE:
                    return "ACK_MESSAGE";
                case PING_REQUEST:
                    return "PING_REQUEST";
                case PING_RESPONSE:
                    return "PING_RESPONSE";
                // The SAP cases sit after PING_RESPONSE (1239) although their numbers are 1218 to
                // 1224.
                case SAP_REGISTRATION_REQUEST:
                    return "SAP_REGISTRATION_REQUEST";
                case SAP_REGISTRATION_RESPONSE:
                    return "SAP_REGISTRATION_RESPONSE";
                case SAP_DEREGISTRATION_REQUEST:
                    return "SAP_DEREGISTRATION_REQUEST";
                case SAP_DEREGISTRATION_RESPONSE:
                    return "SAP_DEREGISTRATION_RESPONSE";
                case SAP_SERVICESTATECHANGE_INDICATION:
                    return "SAP_SERVICESTATECHANGE_INDICATION";
                case SAP_REROUTE_INDICATION:
                    return "SAP_REROUTE_INDICATION";
                case SAP_LOAD_INDICATION:
                    return "SAP_LOAD_INDICATION";
                case APIAUTHSVC_PROTOCOL_MSG:
                    return "APIAUTHSVC_PROTOCOL_MSG";
                case SESSION_REVOCATION:
                    return "SESSION_REVOCATION";
                case ENABLE_ADMIN_THREAD:
                    return "ENABLE_ADMIN_THREAD";
                case COMPACT_SUBSCRIPTION_DATA:
                    return "COMPACT_SUBSCRIPTION_DATA";
                case AUTHORIZATION_V2_REQUEST:
                    return "AUTHORIZATION_V2_REQUEST";
                case AUTHORIZATION_V2_RESPONSE:
                    return "AUTHORIZATION_V2_RESPONSE";
                case TRACE_STATUS:
                    return "TRACE_STATUS";
                case ECHO_REQUEST:
                    return "ECHO_REQUEST";
                case ECHO_RESPONSE:
                    return "ECHO_RESPONSE";
                case TRACE_SUBSCRIPTION_REQUEST:
                    return "TRACE_SUBSCRIPTION_REQUEST";
                case TRACE_SUBSCRIPTION_RESPONSE:
                    return "TRACE_SUBSCRIPTION_RESPONSE";
                case APICD_COMMAND:
                    return "APICD_COMMAND";
                case SERVICE_STATE_INDICATION:
                    return "SERVICE_STATE_INDICATION";
                case ADMIN_DATA:
                    return "ADMIN_DATA";
                // DELETE_TOPIC, LOOKUP and RECAP are listed before CREATE_TOPIC_REQUEST, although
                // CREATE_TOPIC_REQUEST has the lower number, 1256.
                case ACTIVATE_TOPIC:
                    return "ACTIVATE_TOPIC";
                case DEACTIVATE_TOPIC:
                    return "DEACTIVATE_TOPIC";
                case DELETE_TOPIC:
                    return "DELETE_TOPIC";
                case LOOKUP_TOPIC:
                    return "LOOKUP_TOPIC";
                case LOOKUP_TOPIC_RESPONSE:
                    return "LOOKUP_TOPIC_RESPONSE";
                case RECAP_REQUEST:
                    return "RECAP_REQUEST";
                // This case also catches ADD_TOPIC, since both are 1256; a second case label for
                // ADD_TOPIC would not compile.
                case CREATE_TOPIC_REQUEST:
                    return "CREATE_TOPIC_REQUEST";
                case CREATE_TOPIC_RESPONSE:
                    return "CREATE_TOPIC_RESPONSE";
                case REGISTER_SERVICE_REQUEST:
                    return "REGISTER_SERVICE_REQUEST";
                case REGISTER_SERVICE_RESPONSE:
                    return "REGISTER_SERVICE_RESPONSE";
                case DEREGISTER_SERVICE:
                    return "DEREGISTER_SERVICE";
                case PLATFORM_REPLICATION:
                    return "PLATFORM_REPLICATION";
                case PLATFORM_REPLICATION_CACHECONTENT:
                    return "PLATFORM_REPLICATION_CACHECONTENT";
                case TOPIC_SUBSCRIBED:
                    return "TOPIC_SUBSCRIBED";
                case TOPIC_RESUBSCRIBED:
                    return "TOPIC_RESUBSCRIBED";
                case TOPIC_UNSUBSCRIBED:
                    return "TOPIC_UNSUBSCRIBED";
                case RECAP_REQUESTED:
                    return "RECAP_REQUESTED";
                case REGISTER_PRE_SUBSCRIPTION_SERVICE_REQUEST:
                    return "REGISTER_PRE_SUBSCRIPTION_SERVICE_REQUEST";
                case SUBSCRIPTION_REBALANCE:
                    return "SUBSCRIPTION_REBALANCE";
                case SUB_SERVICE_CODE_STATUS:
                    return "SUB_SERVICE_CODE_STATUS";
                case REGISTER_SUBSCRIPTION_SERVICE_REQUEST:
                    return "REGISTER_SUBSCRIPTION_SERVICE_REQUEST";
                case REGISTER_SUBSCRIPTION_SERVICE_RESPONSE:
                    return "REGISTER_SUBSCRIPTION_SERVICE_RESPONSE";
                case REGISTER_RESOLVE_SERVICE_REQUEST:
                    return "REGISTER_RESOLVE_SERVICE_REQUEST";
                case REGISTER_RESOLVE_SERVICE_RESPONSE:
                    return "REGISTER_RESOLVE_SERVICE_RESPONSE";
                case REGISTER_REQUEST_SERVICE_REQUEST:
                    return "REGISTER_REQUEST_SERVICE_REQUEST";
                case REGISTER_REQUEST_SERVICE_RESPONSE:
                    return "REGISTER_REQUEST_SERVICE_RESPONSE";
                // ALIVE_REQUEST and ALIVE_RESPONSE (1280 and 1281) get their own names here,
                // separate from the ALIVE case for 984.
                case ALIVE_REQUEST:
                    return "ALIVE_REQUEST";
                case ALIVE_RESPONSE:
                    return "ALIVE_RESPONSE";

                // Reached for any number without a case: gaps such as 964, the limits 900 and
                // 1999, 993, and every value below 950 or above 1281.
                default:
                    // Every unmatched code gets the same fixed text, so the number cannot be
                    // recovered from the result. For example, toString(964) and toString(5000)
                    // both return "UNKNOWN".
                    return "UNKNOWN";
            }
        }
    }
}
