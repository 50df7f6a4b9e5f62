#!/usr/bin/python3
"""Stand-in for the temperature controller (a device, not rebuilt): a plain Modbus TCP
server on 127.0.0.1:502, unit 1, 65536 holding registers that start at 0.
Register number = address. It only stores what is written and answers what is read.
Runs on Debian's python3-pymodbus 3.0: /usr/bin/python3 stubs/controller.py"""
from pymodbus.datastore import ModbusSequentialDataBlock, ModbusServerContext, ModbusSlaveContext
from pymodbus.server import StartTcpServer

store = ModbusSlaveContext(hr=ModbusSequentialDataBlock(0, [0] * 65536), zero_mode=True)
StartTcpServer(context=ModbusServerContext(slaves={1: store}, single=False), address=("127.0.0.1", 502),
               allow_reuse_address=True)
