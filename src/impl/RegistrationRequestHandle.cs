/*
 * Tracks a single service-registration request. The provider calls back with either a transport
 * outcome or a payload; the payload is decoded into a RegisterServiceResponse, and on success the
 * service name is recorded in a shared dictionary. In every case the handle then marks itself
 * complete, waking a synchronous caller blocked in waitCompletion, and passes the DetailedResult
 * to the optional continuation. Timeouts, IO errors, failed requests and decode errors all take
 * the failure path, which leaves the dictionary untouched. Both constructors are private, so only
 * code inside this class can create instances.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.exception;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;

using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl {
    internal class RegistrationRequestHandle :
                RequestHandleCb, RequestProvider.ResponseHandler {
        /// <summary>
        /// Source tag recorded in the DetailedResult that is built when the response cannot be
        /// decoded.
        /// </summary>
        private static readonly string s_source =
            "RegistrationRequestHandle";

        private static readonly Logger s_logger =
            Logger.getLogger("bravelor.RegistrationRequestHandle");

        private readonly string d_serviceName;
        /// <summary>
        /// Private monitor that guards only d_isComplete. The shared dictionary is locked
        /// separately, on the dictionary object itself.
        /// </summary>
        private readonly object d_lock;
        /// <summary>
        /// Optional callback, null when the two-argument constructor is used. Without it,
        /// completion is observable only through waitCompletion returning.
        /// </summary>
        private readonly Continuation d_continuation;

        public delegate void Continuation(object argument);
        private bool d_isComplete;
        /// <summary>
        /// Supplied by the creator and shared with other code. Writes lock the dictionary object
        /// itself, so any other reader or writer must lock that same object to coordinate with this
        /// handle.
        /// </summary>
        private Dictionary<string,string> d_registeredServiceSet;

        private RegistrationRequestHandle(
                string serviceName,
                Dictionary<string, string> registeredServiceSet,
                Continuation continuation) {
            d_serviceName = serviceName;
            d_registeredServiceSet = registeredServiceSet;
            d_lock = new object();
            d_continuation = continuation;
            d_isComplete = false;
        }

        private RegistrationRequestHandle(
                string serviceName,
                Dictionary<string,string> registeredServiceSet)
            : this(serviceName, registeredServiceSet, null) {
        }

        #region RequestHandle:Members

        public string serviceName() {
            return d_serviceName;
        }

        #endregion

        /// <summary>
        /// Setting the flag and pulsing under d_lock means a thread in waitCompletion cannot miss
        /// the change. Callers run this before the continuation, so a blocked waiter is released
        /// even if the continuation throws.
        /// </summary>
        private void completeRequest() {
            lock(d_lock) {
                d_isComplete = true;
                Monitor.PulseAll(d_lock);
            }
        }

        private void onFinalResponseReceived(
                DetailedResult result) {
            completeRequest();

            if (d_continuation != null) {
                d_continuation(result);
            }
        }


        #region RequestProvider.ResponseHandler:Members

        /// <summary>
        /// Failure path shared by transport errors and decode errors. It completes the handle and
        /// forwards the result without recording the service name.
        /// </summary>
        public void onRequestFailed(DetailedResult result) {
            completeRequest();
            if (d_continuation != null) {
                d_continuation(result);
            }
        }
        #endregion

        #region blocking call for sync mode

        /// <summary>
        /// Blocks with no timeout until completeRequest has run. It returns at once if completion
        /// already happened, and the loop rechecks the flag after each wakeup.
        /// </summary>
        public void waitCompletion() {
            lock(d_lock) {
                while (!d_isComplete) {
                    Monitor.Wait(d_lock);
                }
            }
        }
        #endregion

        #region implements RequestProvider.Response handler

        /// <summary>
        /// An IOException during decoding becomes a DetailedResult with code -1 and is routed to
        /// onRequestFailed. Otherwise the decoded result code alone decides whether the name is
        /// added before completion.
        /// </summary>
        public void onResponseReceived(MessageProlog prolog, ByteBuffer payload) {
            ByteBufferInputStream bbis = new ByteBufferInputStream(payload);
            RegisterServiceResponse response = new RegisterServiceResponse();
            DetailedResult result;

            try {
                BerDecoderUtil.decode(bbis,response);
            }
            catch (IOException ioe) {
                s_logger.log(System.Diagnostics.TraceLevel.Warning, 
                    "failed to decode: " +
                    MessageTypes.toString(MessageTypes.REGISTER_SERVICE_RESPONSE),
                    ioe);
                s_logger.info("service registration failed, response");
                result = new DetailedResult(-1,
                        "failed to decode " +
                        MessageTypes.toString(MessageTypes.REGISTER_SERVICE_RESPONSE),
                        s_source, "IO_ERROR",
                        "onResponseReceivedFailed");
                onRequestFailed(result);
                return;
            }

            result = new DetailedResult(response.resultCode());

            if (!result.isFailure()) {
                // The lock is on the shared dictionary, not on this handle. The service name is
                // used as both key and value.
                lock (d_registeredServiceSet) {
                    // put the data in the registered service set
                    d_registeredServiceSet[serviceName()] = serviceName();
                }
            }

            onFinalResponseReceived(result);
        }

        public void onResponse(
            PlatformProxy.RequestResult result,
            MessageProlog prolog,
            ByteBuffer payload) {
            // Only these three transport outcomes count as failures, and the enum value cast to
            // int becomes the failure code. Any other RequestResult is treated as a delivered
            // response, and its payload is decoded.
            if (result == PlatformProxy.RequestResult.TIMEOUT ||
                result == PlatformProxy.RequestResult.IO_ERROR ||
                result == PlatformProxy.RequestResult.FAILED) {
                onRequestFailed(DetailedResult.Fail((int) result));
                return;
            }

            onResponseReceived(prolog, payload);
        }
        #endregion

    } // end of class
}
