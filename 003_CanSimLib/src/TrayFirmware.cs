internal partial class TrayFirmware {
    internal static byte handle;
    internal static ulong outData;
    internal static byte deviceAddr;
    /// <summary>
    /// Register index for the simulated device. Each start resets it to 0, but a repeated start
    /// keeps it, so a register sent by the preceding write carries into the reads that follow.
    /// </summary>
    internal static byte memAddr;
    /// <summary>
    /// Taken from bit 0 of the address byte given to i2c_start, i2c_start_wait or i2c_rep_start.
    /// Both read functions return 0 while it is false.
    /// </summary>
    internal static bool bRead;
    internal static bool active;
    /// <summary>
    /// Counts the bytes written since the last start. Only address 80 uses it: byte 0 becomes
    /// memAddr and byte 1 is stored at that register.
    /// </summary>
    internal static byte count;
    internal static void i2c_init() {
        return ;
    }
    internal static void i2c_stop() {
        // Only clears active. deviceAddr, memAddr and count keep their values until the next
        // start, but every write and read refuses work while active is false.
        active = false;
    }
    internal static byte i2c_start(byte addr) {
        // Bit 0 is the read flag, so it is masked off to keep the address in its shifted byte
        // form: 81 becomes deviceAddr 80 with bRead true, and 80 stays 80 with bRead false.
        deviceAddr = ((byte) (addr & 254u));
        int num;
        if (((addr & 1) == 1)) {
            num = 1;
        }
        else {
            num = 0;
        }
        bRead = num != 0;
        active = true;
        // A fresh transaction restarts the byte counter and the register index. The result is
        // always 0, so this start never reports a missing device.
        count = 0;
        memAddr = 0;
        byte result;
        result = 0;
        return result;
    }
    /// <summary>
    /// Switches direction inside an open transaction and fails with 1 when no start is active.
    /// Unlike i2c_start, it leaves count and memAddr untouched, so a register index sent by the
    /// preceding write is used by the reads that follow.
    /// </summary>
    internal static byte i2c_rep_start(byte addr) {
        byte result;
        if ((!active)) {
            result = 1;
        }
        else {
            deviceAddr = ((byte) (addr & 254u));
            int num;
            if (((addr & 1) == 1)) {
                num = 1;
            }
            else {
                num = 0;
            }
            bRead = num != 0;
            result = 0;
        }
        return result;
    }
    /// <summary>
    /// Same effect as i2c_start: it clears count and memAddr, opens the transaction and always
    /// returns 0. The ioi2c_* helpers open every transaction through this entry point.
    /// </summary>
    internal static byte i2c_start_wait(byte addr) {
        deviceAddr = ((byte) (addr & 254u));
        int num;
        if (((addr & 1) == 1)) {
            num = 1;
        }
        else {
            num = 0;
        }
        bRead = num != 0;
        active = true;
        count = 0;
        memAddr = 0;
        byte result;
        result = 0;
        return result;
    }
    /// <summary>
    /// Returns 1 only when no transaction is open. Bytes for an address other than 80, 208 or 216
    /// are accepted with 0 and dropped.
    /// </summary>
    internal static byte i2c_write(byte data) {
        byte result;
        if ((!active)) {
            result = 1;
        }
        else {
            switch (deviceAddr) {
                case 80: {
                        // For address 80 the first byte after a start selects the register and the
                        // second is stored there; later bytes only advance count. count is a byte,
                        // so after 256 bytes it wraps to 0 and the next byte is taken as a
                        // register index again.
                        if ((count == 0)) {
                            memAddr = data;
                        }
                        else if ((count == 1)) {
                            CanSimLib.Simulator.getInstance().write_i2cDS3501(memAddr, data);
                        }
                        count = ((byte) (count + 1u));
                    }
                    break;
                // The two converter addresses forward every written byte as it comes, with no
                // register step, and never change memAddr.
                case 208: {
                        CanSimLib.Simulator.getInstance().write_i2cMCP3424_PWR(data);
                    }
                    break;
                case 216: {
                        CanSimLib.Simulator.getInstance().write_i2cMCP3424_HVS(data);
                    }
                    break;
            }
            result = 0;
        }
        return result;
    }
    /// <summary>
    /// Returns 0 both for a refused read (no open transaction, or one opened in write mode) and for
    /// a device value of 0, so callers cannot tell the two apart from the result.
    /// </summary>
    internal static byte i2c_readAck() {
        byte now;
        byte result;
        if ((!active || !bRead)) {
            result = 0;
        }
        else {
            now = 0;
            switch (deviceAddr) {
                case 80: {
                        now = CanSimLib.Simulator.getInstance().read_i2cDS3501(memAddr);
                    }
                    break;
                case 208: {
                        now = CanSimLib.Simulator.getInstance().read_i2cMCP3424_PWR(memAddr);
                    }
                    break;
                case 216: {
                        now = CanSimLib.Simulator.getInstance().read_i2cMCP3424_HVS(memAddr);
                    }
                    break;
            }
            // Advancing after each acknowledged read makes consecutive readAck calls walk through
            // registers: starting at 5, three calls read registers 5, 6 and 7 and leave memAddr at
            // 8.
            memAddr = ((byte) (memAddr + 1u));
            result = now;
        }
        return result;
    }
    /// <summary>
    /// Reads the same register readAck would, but does not advance memAddr. ioi2c_readFromDevice
    /// uses it for the last byte of a burst.
    /// </summary>
    internal static byte i2c_readNak() {
        byte now;
        byte result;
        if ((!active || !bRead)) {
            result = 0;
        }
        else {
            now = 0;
            switch (deviceAddr) {
                case 80: {
                        now = CanSimLib.Simulator.getInstance().read_i2cDS3501(memAddr);
                    }
                    break;
                case 208: {
                        now = CanSimLib.Simulator.getInstance().read_i2cMCP3424_PWR(memAddr);
                    }
                    break;
                case 216: {
                        now = CanSimLib.Simulator.getInstance().read_i2cMCP3424_HVS(memAddr);
                    }
                    break;
            }
            result = now;
        }
        return result;
    }
    internal static byte bCapSwitchAvailable;
    internal static byte bModeSwitchAvailable;
    internal static microswitch_t motorStoppedByIRQ;
    internal static byte ignoreDirSerTime;
    internal static byte ignoreArmParTime;
    internal static byte step;
    internal static byte motorOnTime;
    /// <summary>
    /// Reported by motorctrl_moduleState. motorctrl_init moves it from MODULE_INITIALIZING to
    /// MODULE_IDLE only in its INIT_DONE step, and that step never clears MODULE_ERROR.
    /// </summary>
    internal static motorctrl_moduleState_t moduleState;
    /// <summary>
    /// Progress of the start-up sequence, which motorctrl_init advances by at most one state per
    /// call.
    /// </summary>
    internal static initState_t initState;
    internal static motorctrl_moduleState_t motorctrl_moduleState() {
        motorctrl_moduleState_t ret_val;
        ret_val = moduleState;
        return ret_val;
    }
    /// <summary>
    /// Motor signals count as unavailable while any of the four motor switch actions is running.
    /// Otherwise they count as available only once initialisation has reached INIT_DONE.
    /// </summary>
    internal static byte motorctrl_motorSignalsAvailable() {
        byte available;
        byte ret_val;
        switch (state_action()) {
            case action_t.ACTIONMCSWITCHTODIRECT:
            case action_t.ACTIONMCSWITCHTOSERIAL:
            case action_t.ACTIONMCSWITCHTOARM:
            case action_t.ACTIONMCSWITCHTOPARALLEL:
                return 0;
        }
        if ((initState == initState_t.INIT_DONE)) {
            available = 1;
        }
        else {
            available = 0;
        }
        ret_val = available;
        return ret_val;
    }
    /// <summary>
    /// Works as a step function: each call handles the current initState and returns, so the caller
    /// must keep calling it until motorctrl_moduleState no longer reads MODULE_INITIALIZING. The
    /// SWITCHING_TO_ARM step reads capSwitchAvailable from the current call, not the stored
    /// bCapSwitchAvailable, so later calls need the same arguments as the first.
    /// </summary>
    internal static void motorctrl_init(byte modeSwitchAvaiable, byte capSwitchAvailable) {
        byte armPos;
        byte directPos;
        byte parPos;
        byte serPos;
        switch (initState) {
            case initState_t.INIT:
                // With neither switch available there is nothing to move, so initialisation ends
                // at once and the module goes straight to idle.
                if (((modeSwitchAvaiable == 0) && (capSwitchAvailable == 0))) {
                    initState = initState_t.INIT_DONE;
                    moduleState = motorctrl_moduleState_t.MODULE_IDLE;
                }
                else {
                    moduleState = motorctrl_moduleState_t.MODULE_INITIALIZING;
                    bModeSwitchAvailable = modeSwitchAvaiable;
                    bCapSwitchAvailable = capSwitchAvailable;
                    // The two position readings are set to zero here, so this pass leaves the
                    // position flags alone and starts the move to ARM.
                    armPos = 0;
                    directPos = 0;
                    if (((armPos != 0) && (directPos != 0))) {
                        initState = initState_t.INIT_DONE;
                        moduleState = motorctrl_moduleState_t.MODULE_ERROR;
                        state_logError(error_t.DirectAndSerialPosition, 0, 0);
                    }
                    else {
                        if (((armPos != 0) && (directPos == 0))) {
                            state_setArmPos();
                        }
                        else if (((armPos == 0) && (directPos != 0))) {
                            state_setDirectPos();
                        }
                        if (((armPos == 0) && (directPos == 0))) {
                            initState = initState_t.SWITCHING_TO_ARM;
                            motorctrl_switchToARM();
                        }
                        else if ((capSwitchAvailable != 0)) {
                            // Entering SWITCHING_DOWN_TO_END zeroes motorOnTime, because that
                            // state uses it as its own tick count before it evaluates positions.
                            initState = initState_t.SWITCHING_DOWN_TO_END;
                            motorOnTime = 0;
                            io_setMotorSel(1);
                        }
                        else {
                            initState = initState_t.INIT_DONE;
                        }
                    }
                }
                break;
            case initState_t.SWITCHING_TO_ARM:
                // motorctrl_getMotorDone is passed NONE as the next action. Until state_action()
                // reads NONE, this step returns and must be polled again.
                motorctrl_getMotorDone(action_t.NONE);
                if ((state_action() != action_t.NONE)) {
                    break;
                }
                // The cap stage is skipped if neither arm nor direct is reported after the move.
                if (((state_getArmPos() == 0) && (state_getDirectPos() == 0))) {
                    initState = initState_t.INIT_DONE;
                }
                else if ((capSwitchAvailable != 0)) {
                    initState = initState_t.SWITCHING_DOWN_TO_END;
                    motorOnTime = 0;
                    io_setMotorSel(1);
                }
                else {
                    initState = initState_t.INIT_DONE;
                }
                break;
            case initState_t.SWITCHING_DOWN_TO_END:
                // motorOnTime was zeroed on entry, so the first call leaves it at 1 and returns.
                // The positions are evaluated on the second call.
                motorOnTime = ((byte) (motorOnTime + 1u));
                if ((motorOnTime < 2)) {
                    break;
                }
                // With parPos 1 and serPos 0, the parallel flag 16 is set and initialisation ends
                // without a serial move.
                parPos = 1;
                serPos = 0;
                if (((parPos != 0) && (serPos != 0))) {
                    moduleState = motorctrl_moduleState_t.MODULE_ERROR;
                    initState = initState_t.INIT_DONE;
                    state_logError(error_t.DirectAndSerialPosition, 0, 0);
                }
                else {
                    if (((parPos != 0) && (serPos == 0))) {
                        state_setParPos();
                    }
                    else if (((parPos == 0) && (serPos != 0))) {
                        state_setSerPos();
                    }
                    if (((parPos == 0) && (serPos == 0))) {
                        initState = initState_t.SWITCHING_TO_SERIAL;
                        motorctrl_switchToSerial();
                    }
                    else {
                        initState = initState_t.INIT_DONE;
                    }
                }
                break;
            case initState_t.SWITCHING_TO_SERIAL:
                // Waits for the serial move the same way the ARM step waits, then finishes.
                motorctrl_getMotorDone(action_t.NONE);
                if ((state_action() != action_t.NONE)) {
                    break;
                }
                initState = initState_t.INIT_DONE;
                break;
            case initState_t.INIT_DONE:
                // Only an initialising module becomes idle. MODULE_ERROR set earlier stays, and
                // repeated calls after completion change nothing.
                if ((moduleState == motorctrl_moduleState_t.MODULE_INITIALIZING)) {
                    moduleState = motorctrl_moduleState_t.MODULE_IDLE;
                }
                break;
        }
    }
    /// <summary>
    /// Starts a motor move. It resets the tick counters that motorctrl_getMotorDone uses and keeps
    /// the HV state. It also clears both the arm flag 2 and the direct flag 4, so neither position
    /// is reported while moving; getMotorDone sets 2 again when the move completes.
    /// </summary>
    internal static void motorctrl_switchToARM() {
        step = 0;
        motorOnTime = 0;
        state_setStateAndFlags(state_hvState(), action_t.ACTIONMCSWITCHTOARM, 0, ((ushort) (4 + 2)));
    }
    /// <summary>
    /// Clears the same pair 2 and 4 as the ARM move. Only the completion flag differs: 4 instead of
    /// 2.
    /// </summary>
    internal static void motorctrl_switchToDirect() {
        step = 0;
        motorOnTime = 0;
        state_setStateAndFlags(state_hvState(), action_t.ACTIONMCSWITCHTODIRECT, 0, ((ushort) (2 + 4)));
    }
    /// <summary>
    /// Serial and parallel moves both clear flags 16 and 32. On completion getMotorDone sets 32 for
    /// serial and 16 for parallel.
    /// </summary>
    internal static void motorctrl_switchToSerial() {
        step = 0;
        motorOnTime = 0;
        state_setStateAndFlags(state_hvState(), action_t.ACTIONMCSWITCHTOSERIAL, 0, ((ushort) (16 + 32)));
    }
    internal static void motorctrl_switchToParallel() {
        step = 0;
        motorOnTime = 0;
        state_setStateAndFlags(state_hvState(), action_t.ACTIONMCSWITCHTOPARALLEL, 0, ((ushort) (16 + 32)));
    }
    /// <summary>
    /// Meant to be called every tick while a move runs; it returns at once unless one of the four
    /// motor actions is current. motorOnTime counts calls since the move started, so the 16th call
    /// completes the move. That call sets the destination position flag and passes nextAction to
    /// state_setStateAndFlags, keeping the HV state.
    /// </summary>
    internal static void motorctrl_getMotorDone(action_t nextAction) {
        switch (state_action()) {
            case action_t.ACTIONMCSWITCHTODIRECT:
            case action_t.ACTIONMCSWITCHTOSERIAL:
            case action_t.ACTIONMCSWITCHTOARM:
            case action_t.ACTIONMCSWITCHTOPARALLEL:
                break;
            default:
                return ;
        }
        motorOnTime = ((byte) (motorOnTime + 1u));
        if ((motorOnTime < 16)) {
            return ;
        }
        step = ((byte) (step + 1u));
        switch (state_action()) {
            case action_t.ACTIONMCSWITCHTODIRECT:
                state_setStateAndFlags(state_hvState(), nextAction, 4, 0);
                break;
            case action_t.ACTIONMCSWITCHTOSERIAL:
                state_setStateAndFlags(state_hvState(), nextAction, 32, 0);
                break;
            case action_t.ACTIONMCSWITCHTOARM:
                state_setStateAndFlags(state_hvState(), nextAction, 2, 0);
                break;
            case action_t.ACTIONMCSWITCHTOPARALLEL:
                state_setStateAndFlags(state_hvState(), nextAction, 16, 0);
                break;
        }
    }
    internal static int breakDownWait;
    internal static LoadParams loadParams;
    internal static byte IsegDualStageHvPS;
    internal static byte EICRB;
    internal static byte EIMSK;
    internal static byte DDRG;
    internal static byte DDRF;
    internal static byte DDRE;
    internal static byte DDRD;
    internal static byte DDRC;
    internal static byte DDRB;
    internal static byte DDRA;
    internal static byte PING;
    internal static byte PINF;
    internal static byte PINE;
    internal static byte PIND;
    internal static byte PINC;
    internal static byte PINB;
    internal static byte PINA;
    internal static byte PORTG;
    internal static byte PORTF;
    internal static byte PORTE;
    internal static byte PORTD;
    internal static byte PORTC;
    internal static byte PORTB;
    internal static byte PORTA;
    internal static int spareValue;
    internal static tdrFrame_t tdrFrame;
    internal static byte waitingTime;
    internal static ushort destState;
    internal static byte bDualMode;
    internal static hvpsctrl_moduleState_t m_hvpsctrl_moduleState;
    internal static hvpsctrl_moduleState_t hvpsctrl_moduleState() {
        hvpsctrl_moduleState_t ret_val;
        ret_val = m_hvpsctrl_moduleState;
        return ret_val;
    }
    /// <summary>
    /// Starts in full range, with hpd mode off and the full-range flag 2048 set. The lower-range
    /// flag 1024 is not cleared here.
    /// </summary>
    internal static void hvpsctrl_init(byte dualMode) {
        io_setHpdMode(0);
        bDualMode = dualMode;
        m_hvpsctrl_moduleState = hvpsctrl_moduleState_t.HVPS_IDLE;
        state_setHvpsFR();
    }
    /// <summary>
    /// Both range flags 1024 and 2048 are cleared during the switch, so neither range is reported.
    /// destState records which one hvpsctrl_getHvpsDone sets when the wait ends.
    /// </summary>
    internal static void hvpsctrl_switchToFullRange() {
        destState = 2048;
        waitingTime = 0;
        io_setHpdMode(0);
        state_setStateAndFlags(state_hvState(), action_t.ACTIONHVPSSWITCHRANGE, 0, ((ushort) (1024 + 2048)));
    }
    internal static void hvpsctrl_switchToLowerRange() {
        destState = 1024;
        waitingTime = 0;
        io_setHpdMode(1);
        state_setStateAndFlags(state_hvState(), action_t.ACTIONHVPSSWITCHRANGE, 0, ((ushort) (1024 + 2048)));
    }
    /// <summary>
    /// Does nothing unless the range-switch action is current. It counts waitingTime up from the 0
    /// the switch functions set, so the tenth call sets the destState flag (1024 or 2048) and
    /// passes nextAction on. Any other destState leaves the action in place.
    /// </summary>
    internal static void hvpsctrl_getHvpsDone(action_t nextAction) {
        if ((state_action() != action_t.ACTIONHVPSSWITCHRANGE)) {
            return ;
        }
        waitingTime = ((byte) (waitingTime + 1u));
        if ((waitingTime < 10)) {
            return ;
        }
        if (((destState == 1024) || (destState == 2048))) {
            state_setStateAndFlags(state_hvState(), nextAction, destState, 0);
        }
    }
    /// <summary>
    /// The direction bits set here are the outputs the io_set* functions drive: PORTC bits 0, 2 and
    /// 4 for motor direction, select and run; PORTA bits 1, 2 and 6 for HV enable and the two
    /// strikers; and PORTF bit 1 for HVExt.
    /// </summary>
    internal static void io_init() {
        DDRC = ((byte) (DDRC | 0b0001u));
        DDRC = ((byte) (DDRC | 0b0001_0000u));
        DDRC = ((byte) (DDRC | 0b0100u));
        DDRA = ((byte) (DDRA | 0b0100_0000u));
        DDRA = ((byte) (DDRA | 0b0100u));
        DDRA = ((byte) (DDRA | 0b0010u));
        DDRF = ((byte) (DDRF | 0b0010u));
        // For PORTD bit 7 (inhibit on, as io_setInhibit sets it) and PORTG bit 0 (cleared, which
        // io_getHpdMode reads as 1), the port level is written before the direction bit. Each pin
        // therefore starts at that level as soon as it becomes an output.
        PORTD = ((byte) (PORTD | 0b1000_0000u));
        PORTG = ((byte) (PORTG & 0b1111_1110u));
        DDRD = ((byte) (DDRD | 0b1000_0000u));
        DDRG = ((byte) (DDRG | 0b0001u));
        // PORTA bit 0 is the hold signal of io_setHoldSignal and is switched on here. It becomes
        // an output only when io_switchOff sets its direction bit.
        PORTA = ((byte) (PORTA | 0b0001u));
        // Most remaining bits match inputs that io_getSignal_* and io_chkMotorDirModule read
        // through PIN registers: PINA bits 3 and 4, PINC bits 3 and 7, PIND bits 2 and 3, PINE
        // bits 4 and 7, PINF bits 2 and 3, and PING bits 1 and 2. PORTC bit 6, read as READONOFF,
        // is the one cleared.
        PORTA = ((byte) (PORTA | 0b0000_1000u));
        PORTA = ((byte) (PORTA | 0b0001_0000u));
        PORTA = ((byte) (PORTA | 0b0010_0000u));
        PORTC = ((byte) (PORTC | 0b0000_0010u));
        PORTC = ((byte) (PORTC | 0b0000_1000u));
        PORTC = ((byte) (PORTC | 0b0010_0000u));
        PORTC = ((byte) (PORTC & 0b1011_1111u));
        PORTC = ((byte) (PORTC | 0b1000_0000u));
        PORTD = ((byte) (PORTD | 0b0000_0100u));
        PORTD = ((byte) (PORTD | 0b0000_1000u));
        PORTE = ((byte) (PORTE | 0b0001_0000u));
        PORTE = ((byte) (PORTE | 0b1000_0000u));
        PORTF = ((byte) (PORTF | 0b0000_0001u));
        PORTF = ((byte) (PORTF | 0b0000_0010u));
        PORTF = ((byte) (PORTF | 0b0000_0100u));
        PORTF = ((byte) (PORTF | 0b0000_1000u));
        PORTG = ((byte) (PORTG | 0b0000_0010u));
        PORTG = ((byte) (PORTG | 0b0000_0100u));
    }
    /// <summary>
    /// Makes PORTA bit 0 an output and drives it low. This is the same bit io_setHoldSignal(0)
    /// clears.
    /// </summary>
    internal static void io_switchOff() {
        DDRA = ((byte) (DDRA | 0b0001u));
        PORTA = ((byte) (PORTA & 0b1111_1110u));
    }
    internal static void io_setInhibit(byte on) {
        if ((on != 0)) {
            PORTD = ((byte) (PORTD | 0b1000_0000u));
        }
        else {
            PORTD = ((byte) (PORTD & 0b0111_1111u));
        }
    }
    internal static byte io_getInhibit() {
        byte inhibit;
        byte ret_val;
        if (((PORTD & 0b1000_0000) == 0)) {
            inhibit = 1;
        }
        else {
            inhibit = 0;
        }
        ret_val = inhibit;
        return ret_val;
    }
    /// <summary>
    /// Polarity is inverted: on clears PORTG bit 0 and off sets it. io_getHpdMode reports 1 for a
    /// clear bit, so setter and getter agree.
    /// </summary>
    internal static void io_setHpdMode(byte on) {
        if ((on != 0)) {
            PORTG = ((byte) (PORTG & 0b1111_1110u));
        }
        else {
            PORTG = ((byte) (PORTG | 0b0001u));
        }
    }
    internal static byte io_getHpdMode() {
        byte hpdMode;
        byte ret_val;
        if (((PORTG & 0b0000_0001) == 0)) {
            hpdMode = 1;
        }
        else {
            hpdMode = 0;
        }
        ret_val = hpdMode;
        return ret_val;
    }
    internal static void io_setHoldSignal(byte on) {
        if ((on != 0)) {
            PORTA = ((byte) (PORTA | 0b0001u));
        }
        else {
            PORTA = ((byte) (PORTA & 0b1111_1110u));
        }
    }
    internal static void io_setMotorDir(byte on) {
        if ((on != 0)) {
            PORTC = ((byte) (PORTC | 0b0000_0001u));
        }
        else {
            PORTC = ((byte) (PORTC & 0b1111_1110u));
        }
    }
    internal static void io_setMotorSel(byte on) {
        if ((on != 0)) {
            PORTC = ((byte) (PORTC | 0b0000_0100u));
        }
        else {
            PORTC = ((byte) (PORTC & 0b1111_1011u));
        }
    }
    internal static void io_setMotorRun(byte on) {
        if ((on != 0)) {
            PORTC = ((byte) (PORTC | 0b0001_0000u));
        }
        else {
            PORTC = ((byte) (PORTC & 0b1110_1111u));
        }
    }
    internal static void io_setHVStriker(byte on) {
        if ((on != 0)) {
            PORTA = ((byte) (PORTA | 0b0100_0000u));
        }
        else {
            PORTA = ((byte) (PORTA & 0b1011_1111u));
        }
    }
    /// <summary>
    /// Returns the masked bit itself, 64 when set rather than 1, so callers such as goToHVOff test
    /// it against 0. The discharge-striker getter returns 4 and io_getHVExt returns 2 in the same
    /// way.
    /// </summary>
    internal static byte io_getHVStriker() {
        byte ret_val;
        ret_val = ((byte) (PORTA & 0b0100_0000u));
        return ret_val;
    }
    internal static void io_setDischargeStriker(byte on) {
        if ((on != 0)) {
            PORTA = ((byte) (PORTA | 0b0100u));
        }
        else {
            PORTA = ((byte) (PORTA & 0b1111_1011u));
        }
    }
    internal static byte io_getDischargeStriker() {
        byte ret_val;
        ret_val = ((byte) (PORTA & 0b0100u));
        return ret_val;
    }
    internal static void io_setHVEnable(byte on) {
        if ((on != 0)) {
            PORTA = ((byte) (PORTA | 0b0010u));
        }
        else {
            PORTA = ((byte) (PORTA & 0b1111_1101u));
        }
    }
    internal static byte io_getHVExt() {
        byte ret_val;
        ret_val = ((byte) (PORTF & 0b0000_0010u));
        return ret_val;
    }
    internal static void io_setHVExt(byte on) {
        if ((on != 0)) {
            PORTF = ((byte) (PORTF | 0b0000_0010u));
        }
        else {
            PORTF = ((byte) (PORTF & 0b1111_1101u));
        }
    }
    /// <summary>
    /// Each io_getSignal_* returns its bit in place, for example 64 for READONOFF and 8 for FOHM,
    /// never a normalised 1. Only zero versus non-zero carries meaning.
    /// </summary>
    internal static byte io_getSignal_READONOFF() {
        byte ret_val;
        ret_val = ((byte) (PINC & 0b0100_0000u));
        return ret_val;
    }
    internal static byte io_getSignal_FOHM() {
        byte ret_val;
        ret_val = ((byte) (PINC & 0b0000_1000u));
        return ret_val;
    }
    internal static byte io_getSignal_EXTS() {
        byte ret_val;
        ret_val = ((byte) (PINF & 0b0000_0100u));
        return ret_val;
    }
    internal static byte io_getSignal_EXTEMERG() {
        byte ret_val;
        ret_val = ((byte) (PINA & 0b0000_1000u));
        return ret_val;
    }
    internal static byte io_getSignal_EXTKEYSW() {
        byte ret_val;
        ret_val = ((byte) (PINA & 0b0001_0000u));
        return ret_val;
    }
    internal static byte io_getSignal_HVON() {
        byte ret_val;
        ret_val = ((byte) (PINF & 0b0000_1000u));
        return ret_val;
    }
    internal static byte io_getSignal_HVOFF() {
        byte ret_val;
        ret_val = ((byte) (PINE & 0b0001_0000u));
        return ret_val;
    }
    internal static byte io_chkMotorDirModule() {
        byte ret_val;
        ret_val = ((byte) (PING & 0b0000_0010u));
        return ret_val;
    }
    internal static byte io_getSignal_CHR() {
        byte ret_val;
        ret_val = ((byte) (PING & 0b0000_0100u));
        return ret_val;
    }
    internal static byte io_getSignal_RDY() {
        byte ret_val;
        ret_val = ((byte) (PINC & 0b1000_0000u));
        return ret_val;
    }
    internal static byte io_getSignal_ARMPARALLEL() {
        byte ret_val;
        ret_val = ((byte) (PINE & 0b1000_0000u));
        return ret_val;
    }
    internal static byte io_getSignal_DIRECTSERIAL() {
        byte ret_val;
        ret_val = ((byte) (PIND & 0b0000_0100u));
        return ret_val;
    }
    internal static byte io_getSignal_GROUNDPOS() {
        byte ret_val;
        ret_val = ((byte) (PIND & 0b0000_1000u));
        return ret_val;
    }
    internal static byte io_getSignal_BACKFEED() {
        byte ret_val;
        ret_val = ((byte) (PIND & 0b0000_1000u));
        return ret_val;
    }
    internal static void io_setBackfeedSwitch(byte on) {
        return ;
    }
    internal static void io_setBackfeedDisable(byte on) {
        return ;
    }
    /// <summary>
    /// Uses address 0, which i2c_write routes to no simulated device, so the byte is accepted and
    /// dropped. The stop is sent even when the start fails, and any non-zero status maps to 1.
    /// </summary>
    internal static byte ioi2c_generalCall(byte value) {
        byte ret;
        ret = i2c_start_wait(0);
        if ((ret == 0)) {
            ret = i2c_write(value);
        }
        i2c_stop();
        byte ret_val;
        if ((ret != 0)) {
            ret_val = 1;
        }
        else {
            ret_val = 0;
        }
        return ret_val;
    }
    /// <summary>
    /// For address 80, the addr byte becomes the register index and value is stored there; for 208
    /// and 216, both bytes are forwarded in turn. Each step runs only if the previous one returned
    /// 0, and i2c_stop always closes the transaction.
    /// </summary>
    internal static byte ioi2c_writeToDevice(byte device, byte addr, byte value) {
        byte ret;
        ret = i2c_start_wait(device);
        if ((ret == 0)) {
            ret = i2c_write(addr);
        }
        if ((ret == 0)) {
            ret = i2c_write(value);
        }
        i2c_stop();
        byte ret_val;
        if ((ret != 0)) {
            ret_val = 1;
        }
        else {
            ret_val = 0;
        }
        return ret_val;
    }
    internal static byte ioi2c_writeToDeviceNoAddr(byte device, byte value) {
        byte ret;
        ret = i2c_start_wait(device);
        if ((ret == 0)) {
            ret = i2c_write(value);
        }
        i2c_stop();
        byte ret_val;
        if ((ret != 0)) {
            ret_val = 1;
        }
        else {
            ret_val = 0;
        }
        return ret_val;
    }
    /// <summary>
    /// device is the write address. The register byte is sent in write mode, then device + 1 sets
    /// bit 0 for a repeated start in read mode, which keeps memAddr from the write. With cnt 3 the
    /// reads are readAck, readAck and readNak at registers addr, addr + 1 and addr + 2. A cnt of 0
    /// or 1 still stores one byte into value[0].
    /// </summary>
    internal static unsafe byte ioi2c_readFromDevice(byte device, byte addr, byte cnt, byte* value) {
        int n;
        byte ret;
        ret = i2c_start_wait(device);
        if ((ret == 0)) {
            ret = i2c_write(addr);
        }
        i2c_rep_start(((byte) (device + 1)));
        for (n = 0; n < (cnt - 1); n = n + 1) {
            value[n] = i2c_readAck();
        }
        value[n] = i2c_readNak();
        i2c_stop();
        // The status reflects only the start and the address write; the repeated start and the
        // reads do not change it.
        byte ret_val;
        if ((ret != 0)) {
            ret_val = 1;
        }
        else {
            ret_val = 0;
        }
        return ret_val;
    }
    /// <summary>
    /// Opens directly in read mode with device + 1. Because the start resets memAddr, reading
    /// begins at register 0.
    /// </summary>
    internal static unsafe byte ioi2c_readFromDeviceNoAddr(byte device, byte cnt, byte* value) {
        int n;
        byte ret;
        byte ret_val;
        ret = i2c_start_wait(((byte) (device + 1)));
        for (n = 0; n < (cnt - 1); n = n + 1) {
            value[n] = i2c_readAck();
        }
        value[n] = i2c_readNak();
        i2c_stop();
        if ((ret != 0)) {
            ret_val = 1;
        }
        else {
            ret_val = 0;
        }
        return ret_val;
    }
    internal static void Timer16_clear() {
        return ;
    }
    /// <summary>
    /// Incremented by TIMER0_OVF_vect and declared volatile.
    /// </summary>
    internal static volatile byte cnt_tdrAction;
    internal static volatile byte cnt_16ms;
    internal static byte cnt_70ms;
    internal static byte cnt_200ms;
    internal static byte dischargeTimer;
    internal static byte longDischargeTime;
    internal static byte releaseShootTimer;
    internal static ushort chargingTimer;
    internal static byte checkforUref;
    internal static byte waitForHVPS;
    internal static sbyte varianz;
    internal static byte waitForTxComplete;
    /// <summary>
    /// Both counters are bytes and wrap from 255 to 0 on the next tick.
    /// </summary>
    internal static void TIMER0_OVF_vect() {
        cnt_16ms = ((byte) (cnt_16ms + 1u));
        cnt_tdrAction = ((byte) (cnt_tdrAction + 1u));
    }
    internal static byte backfeedSwitchClosed;
    internal static byte hasBackfeedOption;
    internal static byte systemIsNoisy;
    /// <summary>
    /// Without the backfeed option the call is ignored, and backfeedSwitchClosed is not updated
    /// either. The motor-run output goes low only when opening is requested and
    /// tdr_canOpenBackfeedSwitch allows it, or when backfeed flag 256 is set. Example: b = 0 while
    /// the TDR is between TS_SwitchedOn and TS_SwitchOff gives canClose 1, so the output stays
    /// high.
    /// </summary>
    internal static void setBackfeedSwitch(byte b) {
        byte motorRunOn;
        byte canClose;
        if ((hasBackfeedOption == 0)) {
            return ;
        }
        backfeedSwitchClosed = b;
        if (((backfeedSwitchClosed == 0) && (tdr_canOpenBackfeedSwitch() != 0))) {
            canClose = 0;
        }
        else {
            canClose = 1;
        }
        motorRunOn = canClose;
        if ((state_getBackfeed() != 0)) {
            motorRunOn = 0;
        }
        io_setMotorRun(motorRunOn);
    }
    /// <summary>
    /// The select output is inverted: a non-zero b drives motor select low, and 0 drives it high.
    /// The same pin is driven by motor control and by tdr_setPhase.
    /// </summary>
    internal static void setBackfeedEnable(byte b) {
        byte motorSel;
        if ((hasBackfeedOption == 0)) {
            return ;
        }
        if ((b == 0)) {
            motorSel = 1;
        }
        else {
            motorSel = 0;
        }
        io_setMotorSel(motorSel);
    }
    internal static toSend_t sendLog;
    internal static toSend_t sendBoardInfo;
    internal static toSend_t sendLvInfo;
    internal static toSend_t sendHvInfo;
    internal static toSend_t sendTdrStart;
    internal static toSend_t sendTdrFrame;
    internal static toSend_t sendSwitchOff;
    internal static toSend_t sendSelftest;
    internal static toSend_t sendTdrTriggered;
    internal static byte waitForAckTdr;
    internal static byte waitForAck;
    internal static ushort waitSend;
    internal static ushort tdrFrameIdx;
    internal static switchOffState_t switchOffState;
    internal static byte switchOffConfirmationTimeout;
    internal static byte nominalValue;
    internal static command_t HVcommand;
    internal static settings_t settings;
    internal static wiperAdjust_t wiperAdjust;
    internal static selftest_t lastSelfTestInfo;
    internal static bfKnockKnock_t bfKnockKnock;
    internal static hvdata_t hvdata;
    internal static lvdata_t lvdata;
    internal static data_t data;
    internal static data_in_t data_in;
    internal static st_cmd_t message_out_tdr;
    internal static st_cmd_t message_out;
    internal static rxCtrl_t rxCtrl;
    internal static mcp_t mcp;
    internal static byte nextSampleDS3501;
    internal static mcp3424_t mcp3424;
    internal static DS3501_t ds3501;
    /// <summary>
    /// Always drops HV enable, sets inhibit, zeroes the nominal value and the wiper, and clears the
    /// pending command and the shoot, reference and supply timers. The state change then depends on
    /// the current HV state; states without a case keep their state after these output changes.
    /// </summary>
    internal static void goToHVOff() {
        io_setHVEnable(0);
        io_setInhibit(1);
        nominalValue = 0;
        setWiperValue(0, 1);
        releaseShootTimer = 0;
        checkforUref = 0;
        waitForHVPS = 0;
        io_setHpdMode(0);
        HVcommand = command_t.CMD_NONE;
        switch (state_hvState()) {
            case hvstate_t.HVSTARTING:
            case hvstate_t.HVCHARGING:
            case hvstate_t.HVREADY:
                // A motor switch in progress keeps its action under HVOFF so the move can still
                // complete. Any other action is replaced by NONE after tdr_cancel runs.
                switch (state_action()) {
                    case action_t.ACTIONMCSWITCHTODIRECT:
                    case action_t.ACTIONMCSWITCHTOSERIAL:
                    case action_t.ACTIONMCSWITCHTOARM:
                    case action_t.ACTIONMCSWITCHTOPARALLEL:
                    case action_t.ACTIONMCSWITCHTOGROUND:
                        state_setState(hvstate_t.HVOFF, state_action());
                        break;
                    default:
                        tdr_cancel();
                        state_setState(hvstate_t.HVOFF, action_t.NONE);
                        break;
                }
                break;
            // From HVON the state goes to DISCHARGING_TO_OFF rather than straight to HVOFF. The
            // striker discharge action is chosen when the HV striker output is already on, and
            // dischargeTimer restarts for the new discharge.
            case hvstate_t.HVON:
                if ((io_getHVStriker() != 0)) {
                    state_setState(hvstate_t.DISCHARGING_TO_OFF, action_t.ACTIONDISCHARGEVIASTRIKER);
                }
                else {
                    state_setState(hvstate_t.DISCHARGING_TO_OFF, action_t.ACTIONDISCHARGE);
                }
                dischargeTimer = 0;
                if ((hasBackfeedOption != 0)) {
                    setBackfeedSwitch(1);
                }
                else {
                    io_setDischargeStriker(0);
                }
                break;
            // When tdr_isNewT3060 returns 0, both striker outputs are also dropped. With the
            // backfeed option, the switch is opened and enable restored before the state becomes
            // HVOFF.
            case hvstate_t.TDR:
                tdr_off();
                if ((tdr_isNewT3060() == 0)) {
                    io_setDischargeStriker(0);
                }
                if ((hasBackfeedOption != 0)) {
                    setBackfeedSwitch(0);
                    setBackfeedEnable(1);
                }
                if ((tdr_isNewT3060() == 0)) {
                    io_setHVStriker(0);
                }
                state_setState(hvstate_t.HVOFF, action_t.NONE);
                break;
        }
    }
    /// <summary>
    /// Unlike goToHVOff, it leaves HV enable, hpd mode and the shoot, reference and supply timers
    /// alone. It changes state only from HVON, into DISCHARGING_TO_ON, and restarts both
    /// longDischargeTime and dischargeTimer.
    /// </summary>
    internal static void goToHVOn_Discharged() {
        io_setInhibit(1);
        nominalValue = 0;
        setWiperValue(0, 1);
        HVcommand = command_t.CMD_NONE;
        if ((state_hvState() != hvstate_t.HVON)) {
            return ;
        }
        if ((io_getHVStriker() != 0)) {
            state_setState(hvstate_t.DISCHARGING_TO_ON, action_t.ACTIONDISCHARGEVIASTRIKER);
        }
        else {
            state_setState(hvstate_t.DISCHARGING_TO_ON, action_t.ACTIONDISCHARGE);
        }
        longDischargeTime = 0;
        dischargeTimer = 0;
        if ((hasBackfeedOption != 0)) {
            setBackfeedSwitch(1);
        }
        else {
            io_setDischargeStriker(0);
        }
    }
    internal static byte settingReceived;
    internal static byte motorRun;
    internal static ushort getMemCheckSum() {
        ushort ret_val;
        ret_val = 0;
        return ret_val;
    }
    internal static void set_eeprom_bootflags(byte ok) {
        return ;
    }
    internal static byte isSkipbootloader() {
        byte ret_val;
        ret_val = 1;
        return ret_val;
    }
    /// <summary>
    /// signal carries an identifier offset by 256, so 257 completes the log message and 266 the TDR
    /// start. Identifier 264 and any value outside 256 to 268 fall through to the bit 1024 test.
    /// Example: signal 1030 gives 774, which matches no case; bit 1024 is set, so tdrFrameIdx
    /// advances by one.
    /// </summary>
    internal static void sendCompleted(ushort signal) {
        switch (signal - 256) {
            case 0:
                return ;
            case 1:
                // Each flag is reset only if it was SENDING, so a late completion does not
                // overwrite a different state such as PENDING.
                if ((sendLog == toSend_t.SENDING)) {
                    sendLog = toSend_t.NOTHING;
                }
                return ;
            case 2:
            case 3:
            case 7:
                // These identifiers free the shared transmit slot through state_sendDone instead
                // of clearing a per-message flag.
                state_sendDone();
                return ;
            case 4:
                if ((sendLvInfo == toSend_t.SENDING)) {
                    sendLvInfo = toSend_t.NOTHING;
                }
                return ;
            case 5:
                if ((sendBoardInfo == toSend_t.SENDING)) {
                    sendBoardInfo = toSend_t.NOTHING;
                }
                return ;
            case 6:
                if ((sendHvInfo == toSend_t.SENDING)) {
                    sendHvInfo = toSend_t.NOTHING;
                }
                return ;
            case 8:
                break;
            case 9:
                if ((sendSwitchOff == toSend_t.SENDING)) {
                    sendSwitchOff = toSend_t.NOTHING;
                }
                return ;
            case 10:
                if ((sendTdrStart == toSend_t.SENDING)) {
                    sendTdrStart = toSend_t.NOTHING;
                    // A completed TDR start queues the frame transfer by moving sendTdrFrame to
                    // PENDING.
                    sendTdrFrame = toSend_t.PENDING;
                }
                return ;
            case 11:
                if ((sendSelftest == toSend_t.SENDING)) {
                    sendSelftest = toSend_t.NOTHING;
                }
                return ;
            case 12:
                if ((sendTdrTriggered == toSend_t.SENDING)) {
                    sendTdrTriggered = toSend_t.NOTHING;
                }
                return ;
        }
        if (((signal & 1024) != 0)) {
            tdrFrameIdx = ((ushort) (tdrFrameIdx + 1u));
        }
    }
    internal static byte pos;
    internal static byte id;
    internal static ushort lastID;
    internal static byte cnt;
    internal static byte testGain;
    internal static byte simulateTdrCnt;
    internal static byte canInitDone;
    internal static sbyte cnt_canStartUp;
    internal static byte hvpsReadCnt;
    internal static byte pwrReadCnt;
    internal static byte dsReadCnt;
    internal static byte backfeedCnt;
    /// <summary>
    /// mainInit runs once, then mainLoop is called forever, so main never returns.
    /// </summary>
    internal static int main() {
        mainInit();
        while (true) {
            mainLoop();
        }
    }
    internal static ushort inStateCnt;
    internal static selftest_t selftest;
    internal static hvstate_t hvstate;
    internal static action_t action;
    internal static safetycircuit_t safetyCircuit = safetycircuit_t.SC_CLOSED;
    internal static byte sending;
    internal static item_t msgSending;
    /// <summary>
    /// Bit set read by the state_get* accessors: 1 off mode, 2 arm, 4 direct, 8 ground, 16
    /// parallel, 32 serial, 256 backfeed, 512 no capacitor position, 1024 HVPS lower range, 2048
    /// HVPS full range.
    /// </summary>
    internal static ushort flags;
    /// <summary>
    /// Read and write positions of the send buffer. When they are equal and no send is in flight,
    /// state_txbuffer_empty reports 1.
    /// </summary>
    internal static byte posRD;
    internal static byte posWR;
    internal static byte hostAvailable;
    internal static byte lastCommandID;
    internal static sendBuffer_t sendBuffer;
    internal static void state_init() {
        hvstate = hvstate_t.STATIC;
    }
    internal static void state_setHostAvailable() {
        hostAvailable = 1;
    }
    internal static byte state_isHostAvailable() {
        byte ret_val;
        ret_val = hostAvailable;
        return ret_val;
    }
    internal static hvstate_t state_hvState() {
        hvstate_t ret_val;
        ret_val = hvstate;
        return ret_val;
    }
    internal static action_t state_action() {
        action_t ret_val;
        ret_val = action;
        return ret_val;
    }
    /// <summary>
    /// Puts 0 on PORTB, then gives PORTD bit 4 and PORTG bit 3 each a low-high-low pulse, with
    /// wait_1usec between edges. These are the same strobes setSignal_K and setSignal_A use for
    /// their values.
    /// </summary>
    internal static void resetAllSignals() {
        PORTB = 0;
        PORTD = ((byte) (PORTD & 0b1110_1111u));
        wait_1usec();
        PORTD = ((byte) (PORTD | 0b0001_0000u));
        wait_1usec();
        PORTD = ((byte) (PORTD & 0b1110_1111u));
        wait_1usec();
        PORTG = ((byte) (PORTG & 0b1111_0111u));
        wait_1usec();
        PORTG = ((byte) (PORTG | 0b0000_1000u));
        wait_1usec();
        PORTG = ((byte) (PORTG & 0b1111_0111u));
        wait_1usec();
    }
    /// <summary>
    /// The value goes onto PORTB before the PORTG bit 3 pulse, so it is already present at the
    /// rising edge. setSignal_K does the same with PORTD bit 4.
    /// </summary>
    internal static void setSignal_A(sig_A_t sig) {
        PORTB = ((byte) sig);
        wait_1usec();
        PORTG = ((byte) (PORTG & 0b1111_0111u));
        wait_1usec();
        PORTG = ((byte) (PORTG | 0b0000_1000u));
        wait_1usec();
        PORTG = ((byte) (PORTG & 0b1111_0111u));
        wait_1usec();
    }
    internal static void setSignal_K(sig_K_t sig) {
        PORTB = ((byte) sig);
        wait_1usec();
        PORTD = ((byte) (PORTD & 0b1110_1111u));
        wait_1usec();
        PORTD = ((byte) (PORTD | 0b0001_0000u));
        wait_1usec();
        PORTD = ((byte) (PORTD & 0b1110_1111u));
        wait_1usec();
    }
    internal static safetycircuit_t state_safetycircuit() {
        safetycircuit_t ret_val;
        ret_val = safetyCircuit;
        return ret_val;
    }
    /// <summary>
    /// Flags are set first and cleared second, so a bit in both masks ends cleared. Example:
    /// starting from 0, set 6 and clear 2 leave bit 4 set and bit 2 clear.
    /// </summary>
    internal static void state_setStateAndFlags(hvstate_t hs, action_t ac, ushort setFlags, ushort clearFlags) {
        flags = ((ushort) (flags | setFlags));
        flags = ((ushort) (flags & ~clearFlags));
        state_setState(hs, ac);
    }
    internal static byte first = 1;
    /// <summary>
    /// Returns 1 when id repeats the previous call's id and 0 otherwise, then stores id for the
    /// next call. The very first call returns 0 even if id equals the initial lastCommandID of 0.
    /// </summary>
    internal static byte setLastCommandId(byte id) {
        byte ret;
        byte ret_val;
        if (((id == lastCommandID) && (first == 0))) {
            ret = 1;
        }
        else {
            ret = 0;
        }
        lastCommandID = id;
        first = 0;
        ret_val = ret;
        return ret_val;
    }
    internal static byte state_txbuffer_empty() {
        byte empty;
        byte ret_val;
        // The buffer counts as empty only when no message is in flight (state_sendDone clears
        // sending) and the read position has caught up with the write position.
        if (((sending == 0) && (posRD == posWR))) {
            empty = 1;
        }
        else {
            empty = 0;
        }
        ret_val = empty;
        return ret_val;
    }
    internal static void state_sendDone() {
        sending = 0;
    }
    /// <summary>
    /// Each flag getter turns its bit into exactly 1 or 0.
    /// </summary>
    internal static byte state_getOffMode() {
        byte isSet;
        byte ret_val;
        if (((flags & 1) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setOffMode() {
        flags = ((ushort) (flags | 1u));
    }
    internal static byte state_getArmPos() {
        byte isSet;
        byte ret_val;
        if (((flags & 2) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setArmPos() {
        flags = ((ushort) (flags | 2u));
    }
    internal static byte state_getDirectPos() {
        byte isSet;
        byte ret_val;
        if (((flags & 4) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setDirectPos() {
        flags = ((ushort) (flags | 4u));
    }
    internal static byte state_getGroundPos() {
        byte isSet;
        byte ret_val;
        if (((flags & 8) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setGroundPos() {
        flags = ((ushort) (flags | 8u));
    }
    internal static byte state_getParPos() {
        byte isSet;
        byte ret_val;
        if (((flags & 16) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setParPos() {
        flags = ((ushort) (flags | 16u));
    }
    internal static byte state_getSerPos() {
        byte isSet;
        byte ret_val;
        if (((flags & 32) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setSerPos() {
        flags = ((ushort) (flags | 32u));
    }
    internal static byte state_getNoCapPos() {
        byte isSet;
        byte ret_val;
        if (((flags & 512) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setNoCapPos() {
        flags = ((ushort) (flags | 512u));
    }
    internal static byte state_getBackfeed() {
        byte isSet;
        byte ret_val;
        if (((flags & 256) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static byte state_getHvpsFR() {
        byte isSet;
        byte ret_val;
        if (((flags & 2048) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setHvpsFR() {
        flags = ((ushort) (flags | 2048u));
    }
    internal static byte state_getHvpsLR() {
        byte isSet;
        byte ret_val;
        if (((flags & 1024) > 0)) {
            isSet = 1;
        }
        else {
            isSet = 0;
        }
        ret_val = isSet;
        return ret_val;
    }
    internal static void state_setHvpsLR() {
        flags = ((ushort) (flags | 1024u));
    }
    /// <summary>
    /// Counts a byte from 0 to 7 as a fixed busy wait; only the loop's running time matters.
    /// </summary>
    internal static void wait_1usec() {
        byte n;
        n = 0;
        while (n < 7) {
            n = ((byte) (n + 1u));
        }
    }
    internal static void newdelay(byte duration) {
        byte n2;
        byte n;
        for (n = 0; n < duration; n = ((byte) (n + 1u))) {
            for (n2 = 0; n2 > 250; n2 = ((byte) (n2 + 1u))) {
                wait_1usec();
            }
        }
    }
    internal static selftest_t selftest_info() {
        selftest_t ret_val;
        ret_val = selftest;
        return ret_val;
    }
    internal static tdr_state_t tdrState;
    internal static tdrCapture_t tdrOrder;
    internal static tdrCapture_t tdrParams;
    internal static byte tdrParamsValid;
    internal static byte phaseSelectionEnabled;
    internal static byte phasePinsAquired;
    /// <summary>
    /// Start index that tdr_newFrameAvailable reports for TS_ChangedTrace. Its initial value is
    /// 65535, the ushort maximum.
    /// </summary>
    internal static ushort firstChange = 65535;
    internal static int idx;
    /// <summary>
    /// tdr_capture_stop resets this field to 66 and cycles it through 66, 65, 64, 67. Inside
    /// outtotdr2, the addr parameter hides this field.
    /// </summary>
    internal static byte addr = 66;
    internal static int delayTime;
    internal static int tdrSwitchOffWait;
    internal static int tdrSwitchOnWait;
    internal static byte waitForTheSecondPeak;
    internal static byte orderDone = 1;
    internal static pulseBoard_t pulseBoardType = pulseBoard_t.BT_2_5kV;
    internal static byte T3060new;
    internal static void tdr_setBoardType(pulseBoard_t boardType, byte T3060) {
        pulseBoardType = boardType;
        T3060new = T3060;
    }
    internal static byte tdr_isNewT3060() {
        byte ret_val;
        ret_val = T3060new;
        return ret_val;
    }
    internal static byte keepOn = 1;
    /// <summary>
    /// Runs only for pulseBoardType values above 1 in the enum's integer form. It writes a pattern
    /// to PORTB and pulses PORTG bit 4, then pulses PORTE bit 5 twenty times with PORTB holding
    /// 0b0001_0000 and eight wait_1usec calls after each pulse. It ends with a second PORTB pattern
    /// and another PORTG bit 4 pulse.
    /// </summary>
    internal static void initTdrAfterPowerUp() {
        byte n;
        if (((int) pulseBoardType > 1)) {
            PORTB = 0b1110_0111;
            PORTG = ((byte) (PORTG | 0b0001_0000u));
            PORTG = ((byte) (PORTG & 0b1110_1111u));
            for (n = 0; n < 20; n = ((byte) (n + 1u))) {
                PORTB = 0b0001_0000;
                PORTE = ((byte) (PORTE | 0b0010_0000u));
                PORTE = ((byte) (PORTE & 0b1101_1111u));
                wait_1usec();
                wait_1usec();
                wait_1usec();
                wait_1usec();
                wait_1usec();
                wait_1usec();
                wait_1usec();
                wait_1usec();
            }
            PORTB = 0b1111_1011;
            PORTG = ((byte) (PORTG | 0b0001_0000u));
            PORTG = ((byte) (PORTG & 0b1110_1111u));
        }
    }
    /// <summary>
    /// PORTG bit 3 follows on, and PORTA bit 7 is driven opposite to it. Before switching on,
    /// boards above type 1 first have PORTE bit 5, PORTG bit 4, PORTD bit 4 and PORTB cleared.
    /// </summary>
    internal static void setTdrPower(byte on) {
        if ((on == 0)) {
            PORTG = ((byte) (PORTG & 0b1111_0111u));
            PORTA = ((byte) (PORTA | 0b1000_0000u));
        }
        else {
            if (((int) pulseBoardType > 1)) {
                PORTE = ((byte) (PORTE & 0b1101_1111u));
                PORTG = ((byte) (PORTG & 0b1110_1111u));
                PORTD = ((byte) (PORTD & 0b1110_1111u));
                PORTB = 0;
            }
            PORTG = ((byte) (PORTG | 0b0000_1000u));
            PORTA = ((byte) (PORTA & 0b0111_1111u));
        }
    }
    /// <summary>
    /// Stores the request. Only from TS_None with keepOn set does it power the TDR and enter
    /// TS_SwitchedOn, with tdrSwitchOnWait zeroed and capture parameters invalidated. Clearing
    /// keepOn switches nothing off here.
    /// </summary>
    internal static void tdr_keepOn(byte on) {
        keepOn = on;
        if (((tdrState == tdr_state_t.TS_None) && (keepOn != 0))) {
            setTdrPower(1);
            tdrSwitchOnWait = 0;
            tdrState = tdr_state_t.TS_SwitchedOn;
            tdrParamsValid = 0;
        }
    }
    internal static void tdr_resetpins() {
        PORTB = 0;
        PORTG = ((byte) (PORTG | 0b0000_1000u));
        PORTG = ((byte) (PORTG & 0b1110_1111u));
        PORTD = ((byte) (PORTD & 0b1110_1111u));
        PORTE = ((byte) (PORTE & 0b1101_1111u));
    }
    /// <summary>
    /// Resets the pins, makes PORTB and the strobe lines outputs, and drives 0 onto PORTB while
    /// pulsing PORTG bit 3 and PORTD bit 4 together. It ends with setTdrPower(0), so the TDR stays
    /// unpowered until tdr_keepOn or another caller switches it on.
    /// </summary>
    internal static void tdr_init() {
        tdr_resetpins();
        DDRB = 0b1111_1111;
        DDRG = ((byte) (DDRG | 0b0000_1000u));
        DDRG = ((byte) (DDRG | 0b0001_0000u));
        DDRD = ((byte) (DDRD | 0b0001_0000u));
        DDRE = ((byte) (DDRE | 0b0010_0000u));
        DDRA = ((byte) (DDRA | 0b1000_0000u));
        PORTG = ((byte) (PORTG & 0b1111_0111u));
        PORTD = ((byte) (PORTD & 0b1110_1111u));
        wait_1usec();
        wait_1usec();
        wait_1usec();
        PORTB = 0;
        wait_1usec();
        wait_1usec();
        wait_1usec();
        PORTG = ((byte) (PORTG | 0b0000_1000u));
        PORTD = ((byte) (PORTD | 0b0001_0000u));
        wait_1usec();
        wait_1usec();
        wait_1usec();
        PORTG = ((byte) (PORTG & 0b1111_0111u));
        PORTD = ((byte) (PORTD & 0b1110_1111u));
        setTdrPower(0);
    }
    internal static byte tdr_canOpenBackfeedSwitch() {
        byte ret_val;
        // The range test relies on the declared order of tdr_state_t: every state from
        // TS_SwitchedOn through TS_SwitchOff counts as active and returns 0.
        if (((tdrState >= tdr_state_t.TS_SwitchedOn) && (tdrState <= tdr_state_t.TS_SwitchOff))) {
            ret_val = 0;
        }
        else {
            ret_val = 1;
        }
        return ret_val;
    }
    internal static byte tdr_isPhaseSelectorEnabled() {
        byte ret_val;
        ret_val = phaseSelectionEnabled;
        return ret_val;
    }
    internal static void tdr_enablePhaseSelector() {
        phaseSelectionEnabled = 1;
    }
    /// <summary>
    /// addr 0 writes value straight to PORTB. Any other addr treats value as four control bits: bit
    /// 0 drives PORTG bit 3 and bit 3 drives PORTD bit 4, while bits 1 and 2 are inverted onto
    /// PORTG bit 4 and PORTE bit 5. Example: value 4 drives PORTG bit 3, PORTD bit 4 and PORTE bit
    /// 5 low and PORTG bit 4 high.
    /// </summary>
    internal static void outtotdr2(byte addr, byte value) {
        if ((addr == 0)) {
            PORTB = value;
        }
        else {
            if (((value & 1) != 0)) {
                PORTG = ((byte) (PORTG | 0b0000_1000u));
            }
            else {
                PORTG = ((byte) (PORTG & 0b1111_0111u));
            }
            if (((value & 4) != 0)) {
                PORTE = ((byte) (PORTE & 0b1101_1111u));
            }
            else {
                PORTE = ((byte) (PORTE | 0b0010_0000u));
            }
            if (((value & 8) != 0)) {
                PORTD = ((byte) (PORTD | 0b0001_0000u));
            }
            else {
                PORTD = ((byte) (PORTD & 0b1110_1111u));
            }
            if (((value & 2) != 0)) {
                PORTG = ((byte) (PORTG & 0b1110_1111u));
            }
            else {
                PORTG = ((byte) (PORTG | 0b0001_0000u));
            }
            wait_1usec();
        }
    }
    /// <summary>
    /// to00, to01 and to03 set the two PORTG control lines exactly as outtotdr2 would for values 0,
    /// 1 and 3. They leave PORTD and PORTE alone and do not wait.
    /// </summary>
    internal static void to00() {
        PORTG = ((byte) (PORTG & 0b1111_0111u));
        PORTG = ((byte) (PORTG | 0b0001_0000u));
    }
    internal static void to01() {
        PORTG = ((byte) (PORTG | 0b0000_1000u));
        PORTG = ((byte) (PORTG | 0b0001_0000u));
    }
    internal static void to03() {
        PORTG = ((byte) (PORTG | 0b0000_1000u));
        PORTG = ((byte) (PORTG & 0b1110_1111u));
    }
    /// <summary>
    /// After putting a fixed pattern on PORTB, clears bit 6 of EIMSK, the same bit position that
    /// tdr_has_triggered reads from PINE.
    /// </summary>
    internal static void tdr_capture_done() {
        outtotdr2(0, 0b0101_1111);
        Timer16_clear();
        EIMSK = ((byte) (EIMSK & 0b1011_1111u));
    }
    /// <summary>
    /// Does nothing unless tdr_enablePhaseSelector has been called. The phase is encoded on the
    /// motor direction and select outputs: PHASE_1 drives both low, PHASE_2 drives both high, and
    /// PHASE_3 drives direction high and select low. PHASE_NONE drives the pins low only when phase
    /// 2 or 3 had acquired them, and leaves them alone otherwise.
    /// </summary>
    internal static void tdr_setPhase(tdr_phase_t phase) {
        if ((phaseSelectionEnabled == 0)) {
            return ;
        }
        switch (phase) {
            case tdr_phase_t.PHASE_NONE: {
                    if ((phasePinsAquired != 0)) {
                        io_setMotorDir(0);
                        io_setMotorSel(0);
                    }
                    phasePinsAquired = 0;
                }
                break;
            case tdr_phase_t.PHASE_1: {
                    io_setMotorDir(0);
                    io_setMotorSel(0);
                    phasePinsAquired = 0;
                }
                break;
            case tdr_phase_t.PHASE_2: {
                    io_setMotorDir(1);
                    io_setMotorSel(1);
                    phasePinsAquired = 1;
                }
                break;
            case tdr_phase_t.PHASE_3: {
                    io_setMotorDir(1);
                    io_setMotorSel(0);
                    phasePinsAquired = 1;
                }
                break;
        }
    }
    /// <summary>
    /// Always marks the order done, releases the phase pins and invalidates capture parameters.
    /// Only an active capture (not TS_None, TS_SwitchOff or TS_SwitchedOff) is stopped and put into
    /// TS_SwitchOff with tdrSwitchOffWait at 0.
    /// </summary>
    internal static void tdr_off() {
        orderDone = 1;
        tdr_setPhase(tdr_phase_t.PHASE_NONE);
        if (((tdrState != tdr_state_t.TS_None) && (tdrState != tdr_state_t.TS_SwitchOff) && (tdrState != tdr_state_t.TS_SwitchedOff))) {
            tdr_capture_done();
            tdrSwitchOffWait = 0;
            tdrState = tdr_state_t.TS_SwitchOff;
        }
        tdrParamsValid = 0;
    }
    /// <summary>
    /// Differs from tdr_off by starting tdrSwitchOffWait at 200 and by leaving the phase pins and
    /// tdrParamsValid untouched.
    /// </summary>
    internal static void tdr_cancel() {
        orderDone = 1;
        if (((tdrState != tdr_state_t.TS_None) && (tdrState != tdr_state_t.TS_SwitchOff) && (tdrState != tdr_state_t.TS_SwitchedOff))) {
            tdr_capture_done();
            tdrSwitchOffWait = 200;
            tdrState = tdr_state_t.TS_SwitchOff;
        }
    }
    /// <summary>
    /// Repacks PINE bits: bits 0-1 move to bits 4-5, bit 3 to bit 6 and bit 2 to bit 7, and the low
    /// nibble is always 0. Example: PINE 0b0000_1101 gives 0b1101_0000.
    /// </summary>
    internal static byte inportb() {
        byte result;
        byte ret;
        byte val = PINE;
        ret = ((byte) ((val & 0b0000_0011u) << 4));
        if (((val & 0b0000_1000) != 0)) {
            ret = ((byte) (ret | 0b0100_0000u));
        }
        if (((val & 0b0000_0100) != 0)) {
            ret = ((byte) (ret | 0b1000_0000u));
        }
        result = ret;
        return result;
    }
    internal static byte tdr_has_triggered() {
        byte result;
        byte val;
        val = PINE;
        if (((val & 0b0100_0000) != 0)) {
            result = 1;
        }
        else {
            result = 0;
        }
        return result;
    }
    /// <summary>
    /// Puts a fixed pattern on PORTB and sets control value 4 through outtotdr2. It then writes
    /// pulsewidth with bits 5 and 6 forced on: a pulsewidth of 3 becomes 0b0110_0011.
    /// </summary>
    internal static void tdr_capture_shoot(byte pulsewidth) {
        byte output;
        outtotdr2(0, 0b0100_0111);
        wait_1usec();
        output = ((byte) (pulsewidth | 0b0110_0000u));
        outtotdr2(2, 0b0000_0100);
        wait_1usec();
        outtotdr2(0, output);
    }
    internal static int readAddr;
    /// <summary>
    /// After newdelay, loads a PORTB pattern and control value 0, then runs start steps. Each step
    /// puts addr on PORTB and clocks the control lines through to01, to03 and to00. addr starts at
    /// 66 and decrements, wrapping below 64 to 67, so it repeats 66, 65, 64, 67. readAddr ends
    /// equal to start; a start of 0 runs only the setup.
    /// </summary>
    internal static void tdr_capture_stop(ushort start) {
        ushort n;
        newdelay(250);
        outtotdr2(0, 0b0100_0111);
        outtotdr2(2, 0b0000_0000);
        readAddr = 0;
        n = 0;
        addr = 66;
        for (n = 0; n < start; n = ((ushort) (n + 1u))) {
            PORTB = addr;
            addr = ((byte) (addr - 1u));
            if ((addr < 64)) {
                addr = 67;
            }
            to01();
            to03();
            to00();
            readAddr = readAddr + 1;
        }
    }
    internal static byte setGainWait;
    internal static tdrCapture_t tdr_order() {
        tdrCapture_t ret_val;
        ret_val = tdrOrder;
        return ret_val;
    }
    internal static byte tdr_triggered() {
        byte ret_val;
        ret_val = 0;
        return ret_val;
    }
    /// <summary>
    /// Reports each finished trace once. TS_NewTrace yields start index 0 and marks the order done;
    /// TS_ChangedTrace yields firstChange without touching orderDone. Both move to TS_Done, so the
    /// next call returns 0. Every path writes *startIndex, so it must point to writable memory.
    /// </summary>
    internal static unsafe byte tdr_newFrameAvailable(ushort* startIndex) {
        byte ret_val;
        switch (tdrState) {
            case tdr_state_t.TS_NewTrace:
                *startIndex = 0;
                tdrState = tdr_state_t.TS_Done;
                orderDone = 1;
                ret_val = 1;
                break;
            case tdr_state_t.TS_ChangedTrace:
                *startIndex = firstChange;
                tdrState = tdr_state_t.TS_Done;
                ret_val = 1;
                break;
            default:
                *startIndex = 0;
                ret_val = 0;
                break;
        }
        return ret_val;
    }
    internal static int recaptureSlowDown;
    /// <summary>
    /// Maps each listed state to its identifier text; any value without a case returns "unknown".
    /// </summary>
    internal static string toName(tdr_state_t t) {
        string ret_val;
        switch (t) {
            case tdr_state_t.TS_None:
                ret_val = "TS_None";
                break;
            case tdr_state_t.TS_SwitchedOn:
                ret_val = "TS_SwitchedOn";
                break;
            case tdr_state_t.TS_SetGain:
                ret_val = "TS_SetGain";
                break;
            case tdr_state_t.TS_WaitForTrigger:
                ret_val = "TS_WaitForTrigger";
                break;
            case tdr_state_t.TS_WaitingForShoot:
                ret_val = "TS_WaitingForShoot";
                break;
            case tdr_state_t.TS_Shooting:
                ret_val = "TS_Shooting";
                break;
            case tdr_state_t.TS_Triggered:
                ret_val = "TS_Triggered";
                break;
            case tdr_state_t.TS_Capture:
                ret_val = "TS_Capture";
                break;
            case tdr_state_t.TS_CaptureShoot:
                ret_val = "TS_CaptureShoot";
                break;
            case tdr_state_t.TS_ReCapture:
                ret_val = "TS_ReCapture";
                break;
            case tdr_state_t.TS_ReCaptureShoot:
                ret_val = "TS_ReCaptureShoot";
                break;
            case tdr_state_t.TS_NewTrace:
                ret_val = "TS_NewTrace";
                break;
            case tdr_state_t.TS_ChangedTrace:
                ret_val = "TS_ChangedTrace";
                break;
            case tdr_state_t.TS_Done:
                ret_val = "TS_Done";
                break;
            case tdr_state_t.TS_SwitchOff:
                ret_val = "TS_SwitchOff";
                break;
            default:
                ret_val = "unknown";
                break;
        }
        return ret_val;
    }
}
