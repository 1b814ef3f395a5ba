#!/usr/bin/env python3
"""Writes a sample SD-card SDLOG folder for SdLogReport: Type3 logger files (64 KiB each) of two
sessions, logging RPM (16-bit, 100 ms), TPS (8-bit mean, 200 ms) and STATUS (8-bit, 200 ms) of
the test template tests/EldaRix.Tests/Data/EC/940BC05A.ec2.
Usage: python3 make-sample.py <folder>"""
import os
import struct
import sys
from datetime import datetime, timedelta


def packed(t):
    # u16 year<<4|month, u16 sec<<10|ms, u16 day<<11|hour<<6|min, little-endian
    return struct.pack('<HHH', (t.year << 4) | t.month, (t.second << 10) | (t.microsecond // 1000),
                       (t.day << 11) | (t.hour << 6) | t.minute)


def write(folder, number, session, index, start, event, frames):
    data = bytearray(b'\xff' * 65536)
    data[0:3] = bytes([0xDA, 0x53, event])
    data[3:7] = struct.pack('<I', index)
    data[7:13] = packed(start)
    data[13:17] = struct.pack('<I', session)
    data[17:25] = b'TSW1' + struct.pack('<I', 0x12345)
    # channel table: type|mode|segment, address, period code
    data[256:268] = bytes([0x40, 0x00, 0x10, 8, 0x04, 0x02, 0x10, 9, 0x00, 0x0C, 0x10, 9])
    stream = b''.join(frames)
    data[512:512 + len(stream)] = stream
    with open(os.path.join(folder, '%08X.raw' % number), 'wb') as f:
        f.write(data)


def frames(count, rpm, tps):
    # even frames carry all three channels and a pad, odd frames RPM and a pad
    out = []
    for i in range(count):
        r = rpm + 25 * i
        if i % 2 == 0:
            out.append(bytes([0x5A]) + struct.pack('<H', r) + bytes([tps + i % 50, 2, 0x66]))
        else:
            out.append(bytes([0xA5]) + struct.pack('<H', r) + bytes([0x66]))
    return out


def main():
    folder = sys.argv[1]
    os.makedirs(folder, exist_ok=True)
    start = datetime(2019, 12, 5, 10, 0, 0)
    for i in range(3):
        t = start + timedelta(minutes=10 * i)
        write(folder, 0x10 + i, 7, i, t, 1 if i == 0 else 5, frames(40, 900 + 100 * i, 40))
    later = start + timedelta(hours=1)
    resume = bytes([0xCC]) + packed(later + timedelta(seconds=30)) + bytes([0x66])
    write(folder, 0x13, 8, 0, later, 1, frames(10, 800, 20) + [resume] + frames(10, 850, 30))


if __name__ == '__main__':
    main()
