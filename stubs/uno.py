#!/usr/bin/env python3
"""Stand-in Uno R3 board: answers Firmata and the STK500 v1 bootloader on a pseudo-terminal
linked at the port argv[1], and appends one line to the log argv[2] for each thing it is told
(pin mode, pin value, bytes flashed). Runs until stopped."""
import os
import signal
import sys
import tty

master, slave = os.openpty()
tty.setraw(slave)
port = sys.argv[1]
os.symlink(os.ttyname(slave), port)
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
log = open(sys.argv[2], "a", buffering=1)
address = 0


def read(count=1):
    data = b""
    while len(data) < count:
        data += os.read(master, count - len(data))
    return data


def stk(*answer):
    # An STK500 command ends in CRC_EOP; the answer is INSYNC, the data, OK.
    if read() == b"\x20":
        os.write(master, bytes((0x14, *answer, 0x10)))


try:
    while True:
        command = read()[0]
        if command == 0xF0:
            message = read()
            while not message.endswith(b"\xf7"):
                message += read()
            if message[0] == 0x79:
                name = b"".join(bytes((c, 0)) for c in b"StandardFirmata")
                os.write(master, bytes((0xF0, 0x79, 2, 5)) + name + b"\xf7")
            elif message[0] == 0x6F:
                value = sum(v << 7 * i for i, v in enumerate(message[2:-1]))
                log.write(f"pin {message[1]} value {value}\n")
        elif command == 0xF4:
            pin, mode = read(2)
            log.write(f"pin {pin} mode {mode}\n")
        elif command & 0xF0 == 0xE0:
            lsb, msb = read(2)
            log.write(f"pin {command & 0x0F} value {lsb | msb << 7}\n")
        elif command == 0x55:
            address = int.from_bytes(read(2), "little") * 2
            stk()
        elif command == 0x64:
            size = int.from_bytes(read(2), "big")
            read(1 + size)
            stk()
            log.write(f"flashed {size} bytes at {address:#06x}\n")
        elif command == 0x75:
            stk(0x1E, 0x95, 0x0F)
        elif command in (0x30, 0x50, 0x51):
            stk()
finally:
    os.unlink(port)
