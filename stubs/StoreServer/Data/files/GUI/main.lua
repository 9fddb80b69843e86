print("gui")
