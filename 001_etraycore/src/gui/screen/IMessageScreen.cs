/*
 * Message screen contract: two information text setters and finish or error processing calls.
 */
using System;

namespace etray_core.gui.screen
{
    public interface IMessageScreen
    {
        void setTlInformation(String text);

        void setTlInformationSecond(String text);

        void processFinish();

        void processError();
    }
}
